/*
 * Plain data holder for one action's identifier, index and completion percentages.
 */
using System;

namespace WelroLia
{
    public class ActionProgress
    {
        public int ActionIdIndex;
        public Guid Id;
        public int ActionPercent;
        public int PercentComplete;
    }
}
