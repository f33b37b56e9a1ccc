/*
 * Shared static helpers for the service: finding and creating its working folders under the user's
 * Personal folder, copying files, summing digits for code checks, parsing numbers leniently,
 * GZip-compressing strings as UTF-8, and packing an error list into a Result. GetWorkPath resolves
 * the folder once, caches it in WORK_PATH, and then makes sure it exists through CheckPath.
 * CheckPath walks the path and creates each missing level through CreateDir. The folder and copy
 * helpers return an error string instead of throwing, with null meaning success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aspose.Words;
using System.Data;
using System.IO.Compression;
using ZXing;

namespace WcfFrimsLibrary
{
	public class Utilities
	{
		/// <summary>
		/// Cached work folder; empty means not resolved yet. Because it is public static, setting
		/// it before the first GetWorkPath call replaces the default location.
		/// </summary>
		public static string WORK_PATH = "";
		public const String DATA_PATH = @"\clkit\service\WcfFrims";
		public const String LOG_PATH = @"\log";
		public const String INI_PATH = @"\ini";
        public const String TMP_PATH = @"\tmp";

		public static String GetWorkPath()
		{
			if (String.IsNullOrEmpty(WORK_PATH))
			{
				String userPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				WORK_PATH = userPath + DATA_PATH;
			}
			CheckPath(WORK_PATH);

			return WORK_PATH;
		}

		/// <summary>
		/// Only the work folder itself is made to exist; the returned log subfolder is not created
		/// here, and the same holds for GetIniPath and GetTmpPath.
		/// </summary>
		public static String GetLogPath()
		{
			String workPath = GetWorkPath();
			String logPath = workPath + LOG_PATH;

			return logPath;
		}

		public static String GetIniPath()
		{
			String workPath = GetWorkPath();
			String iniPath = workPath + INI_PATH;

			return iniPath;
		}

        public static String GetTmpPath()
        {
            String workPath = GetWorkPath();
            String tmpPath = workPath + TMP_PATH;

            return tmpPath;
        }

		/// <summary>
		/// Creates every missing level of mPath from the root down and returns the first CreateDir
		/// error, or null. The path must contain a backslash, because ary[1] is read
		/// unconditionally. Example: C:\a\b splits into C:, a and b, so C:\a is checked, then
		/// C:\a\b.
		/// </summary>
		public static String CheckPath(String mPath)
		{
			String err = null;
			if (!System.IO.Directory.Exists(mPath))
			{
				String[] ary = mPath.Split('\\');
				String tempPath = ary[0];
				int start = 1;
				// A leading double backslash splits into two empty entries, so the server name is
				// joined back onto the prefix and the walk starts at the next part: \\srv\share\x
				// checks \\srv\share, then \\srv\share\x.
				if (String.IsNullOrEmpty(ary[1]))
				{
					tempPath = "\\\\" + ary[2];
					start = 3;
				}
				for (int i = start; i < ary.Length; i++)
				{
					tempPath = tempPath + "\\" + ary[i];
					if (!System.IO.Directory.Exists(tempPath))
					{
						err = CreateDir(tempPath);
						if (err != null)
							break;
					}
				}
			}
			return err;
		}

		public static String CreateDir(String mPath)
		{
			String err = null;
			try
			{
				System.IO.Directory.CreateDirectory(mPath);
				// After the folder is created, an allow rule giving the current Windows identity
				// full control is added to its access list.
				System.Security.AccessControl.DirectorySecurity ds = System.IO.Directory.GetAccessControl(mPath);
				ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().Name, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
				System.IO.Directory.SetAccessControl(mPath, ds);
			}
			catch (Exception e)
			{
				err = "CheckPath - Error: " + e.Message;
			}
			return err;
		}

		public static String CopyFile(String mSrcFile, String mDestFile)
		{
			String err = null;
			try
			{
				// File.Copy without overwrite: an existing destination throws, and the message
				// comes back as the error string.
				System.IO.File.Copy(mSrcFile, mDestFile);
			}
			catch (Exception e)
			{
				err = "CopyFile - Error: " + e.Message;
			}
			return err;
		}

		public static bool CheckSum(String code, int in_sum)
		{
			int sum = GetSum(code);

			if (in_sum != sum)
				return false;
			return true;
		}

		/// <summary>
		/// Adds up the decimal digits in code; any character that does not parse as a digit is
		/// skipped by the empty catch. Example: "3a07" gives 3+0+7 = 10.
		/// </summary>
		public static int GetSum(String code)
		{
			int len = code.Length;
			int val = 0;
			for (int i = 0; i < len; i++)
			{
				String tmp = code.Substring(i, 1);
				try
				{
					val = val + Int32.Parse(tmp);
				}
				catch
				{
				}
			}
			return val;
		}


		/// <summary>
		/// Returns 0 when str is not a valid Int32, including on overflow; Convert.ToInt32 also
		/// maps null to 0.
		/// </summary>
		public static int getInteger(String str)
		{
			int value = 0;
			try
			{
				value = Convert.ToInt32(str);
			}
			catch
			{
			}

			return value;
		}

		public static long getLong(String str)
		{
			long value = 0;
			try
			{
				value = Convert.ToInt64(str);
			}
			catch
			{
			}

			return value;
		}

		public static void CopyTo(System.IO.Stream src, System.IO.Stream dest) 
		{
			byte[] bytes = new byte[4096];

			int cnt;

			while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
			{
				dest.Write(bytes, 0, cnt);
			}
		}

		public static byte[] Zip(string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);

			using (var msi = new System.IO.MemoryStream(bytes))
			using (var mso = new System.IO.MemoryStream())
			{
				// The GZip stream must be disposed before ToArray, so that its remaining data and
				// footer are written into mso.
				using (var gs = new System.IO.Compression.GZipStream(mso, CompressionMode.Compress))
				{
					CopyTo(msi, gs);
				}

				return mso.ToArray();
			}
		}

		public static string Unzip(byte[] bytes)
		{
			using (var msi = new System.IO.MemoryStream(bytes))
			using (var mso = new System.IO.MemoryStream())
			{
				using (var gs = new System.IO.Compression.GZipStream(msi, CompressionMode.Decompress))
				{
					CopyTo(gs, mso);
				}

				return Encoding.UTF8.GetString(mso.ToArray());
			}
		}

		/// <summary>
		/// An empty err_list gives an OK result whose only detail is outData; otherwise outData is
		/// dropped and each error becomes a detail.
		/// </summary>
		public static Result GetResult(List<String> err_list, String outData)
		{
			Result result = new Result();
			if (err_list.Count == 0)
			{
				result.Title = "OK";
				result.Detail.Add(outData);
			}
			else
			{ 
				result.Title = "Error";
				foreach (String err in err_list)
					result.Detail.Add(err);
			}

			return result;
		}
	}
}
