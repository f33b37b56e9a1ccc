/*
 * Compares OrderUpdateObj instances by updatetime so a sort puts the earliest update first.
 */
using System;
using System.Collections.Generic;

namespace WcfFrimsLibrary.order
{
    public class OrderUpdateComparer : IComparer<OrderUpdateObj>
    {
        public int Compare(OrderUpdateObj obj1, OrderUpdateObj obj2)
        {
            int ret = 1;
            if (obj1 != null && obj2 == null)
            {
                ret = 0;
            }
            else if (obj1 == null && obj2 != null)
            {
                ret = 0;
            }
            else if (obj1 != null && obj2 != null)
            {
                // Two non-null objects compare by their DateTime: 09:00 sorts before 10:00.
                ret = obj1.updatetime.CompareTo(obj2.updatetime);
            }
            return ret;
        }
    }
}
