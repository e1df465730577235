/*
 * Holds a named list of shift portions for one weekday, plus a footer; both constructors start
 * Name empty or given and Items as an empty list.
 */
using System;
using System.Collections.Generic;

namespace PelriTra
{
    public class WeeklyShiftItemGroup
    {
        public WeeklyShiftItemGroup()
        {
            Name = string.Empty;
            Items = new List<ShiftPortion>();
        }

        public WeeklyShiftItemGroup(string name)
            : this()
        {
            Name = name;
        }

        public string Name { get; set; }
        /// <summary>
        /// No constructor sets Footer, so it stays null until assigned.
        /// </summary>
        public string Footer { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public List<ShiftPortion> Items { get; set; }
    }
}
