/*
 * Reply shape for the service: Title starts as "OK" and Detail as an empty list, so callers only
 * need to set errors.
 */
using System.Collections.Generic;

namespace WcfFrimsLibrary
{
    public class Result
    {
        public string Title { get; set; }
        public List<string> Detail { get; set; }

        public Result()
        {
            this.Title = "OK";
            this.Detail = new List<string>();
        }
    }
}
