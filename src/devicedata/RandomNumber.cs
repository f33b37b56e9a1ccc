/*
 * Produces random values: a list of numbers from 0 to max-1 drawn without repeats, lists or
 * strings of digits 0 to 9 that may repeat, uppercase letters, and digit strings paired with their
 * sum. CreateNumbers is the only method that reads range, and only the max_num constructor fills
 * it. Every other method works the same on either constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WcfFrimsLibrary.devicedata
{
    /// <summary>
    /// This calss is a number factory.
    /// its function is to produce no repeated numbers in a scope.
    /// </summary>
    public class RandomNumber
    {
        /// <summary>
        /// list to hold range number 0~max
        /// </summary>
        private List<int> range;

        /// <summary>
        /// default constructor
        /// </summary>
        public RandomNumber()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="max_num">max number of range</param>
        public RandomNumber(int max_num)
        {
            range = new List<int>(max_num);
            for (int i = 0; i < max_num; i++)
            {
                range.Add(i);
            }
        }


        /// <summary>
        /// create unpeated random number list
        /// </summary>
        /// <param name="count">count of numbers requested</param>
        /// <returns>list of requested numbers</returns>
        public List<int> CreateNumbers(int count)
        {
            // Each pick removes its value from range, so no value repeats and later calls on one
            // instance draw from what is left. On the default constructor range is null and this
            // throws. Asking for more values than remain makes range.Count zero and the modulo
            // throw DivideByZeroException.
            List<int> nums = new List<int>(count);
            Random rnd = new Random();
            int ind = 0;
            for (int i = 0; i < count; i++)
            {
                // Next() is never negative, so the modulo gives an index from 0 to Count-1.
                ind = rnd.Next() % range.Count;
                nums.Add(range[ind]);
                range.RemoveAt(ind);
            }
            return nums;
        }

        public List<int> CreateLessTenNumbers(int count)
        {
            List<int> nums = new List<int>(count);
            Random rnd = new Random();
            int ind = 0;
            for (int i = 0; i < count; i++)
            {
                // Digits may repeat here, unlike CreateNumbers.
                ind = rnd.Next() % 10;
                nums.Add(ind);
            }
            return nums;
        }

        public string GetLessTenNumsString(int count)
        {
            StringBuilder output = new StringBuilder(count);
            Random rnd = new Random();
            int ind = 0;
            for (int i = 0; i < count; i++)
            {
                ind = rnd.Next() % 10;
                output.Append(ind);
            }
            return output.ToString();
        }

        public static string getRandomLetter(int len)
        {
            string[] alphabet = new string[] { "A", "B", "C", "D",
           "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O",
         "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };

            StringBuilder output = new StringBuilder(len);
            Random rnd = new Random();

            for (int i = 0; i < len; i++)
            {
                // Next(26) returns 0 to 25, one index per letter A to Z.
                int ind = rnd.Next(26);
                if (ind > 25) ind = 25;
                output.Append(alphabet[ind]);
            }

            string res = output.ToString();
            return res;
        }

        /// <summary>
        /// Appends the digit sum after the digits: for count 5, the digits 2,0,7,1,9 give 2071919.
        /// The sum can take one or two characters, so the length of the result varies.
        /// </summary>
        public string GetLessTenNumsWithSum(int count)
        {
            string result = "";
            StringBuilder output = new StringBuilder(count);
            Random rnd = new Random();
            int ind = 0;
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                ind = rnd.Next() % 10;
                output.Append(ind);
                sum += ind;
            }
            result = output.ToString() + sum.ToString();
            return result;
        }

        /// <summary>
        /// Like GetLessTenNumsWithSum, but returns the sum separately instead of appending it.
        /// </summary>
        public string GetLessTenNums(int count, out int sum)
        {
            string result = "";
            StringBuilder output = new StringBuilder(count);
            Random rnd = new Random();
            int ind = 0;
            sum = 0;
            for (int i = 0; i < count; i++)
            {
                ind = rnd.Next() % 10;
                output.Append(ind);
                sum += ind;
            }
            result = output.ToString();
            return result;
        }
    }
}
