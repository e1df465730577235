/*
 * Named group of filters with a parallel array of selection flags, where each flag belongs to the
 * filter at the same index.
 */
using System.Collections.Generic;

namespace PelriTra
{
	public class FilterGroup
	{
		public string Name { get; set; }

		public List<Filter> Filters { get; set; }

		public bool[] Selecteds { get; set; }

		/// <summary>
		/// The array is stored as given, so its length is not checked against the filter count.
		/// </summary>
		public FilterGroup (string name,List<Filter> filters, bool[] selecteds)
		{
			this.Name = name;
			this.Filters = filters;
			this.Selecteds = selecteds;

		}

		/// <summary>
		/// Sizes Selecteds to the filter count with every flag false; a null list throws on Count.
		/// </summary>
		public FilterGroup (string name, List<Filter> filters)
		{
			this.Name = name;
			this.Filters = filters;
			Selecteds = new bool[filters.Count];
			for (int i = 0; i < filters.Count; i++) {
				Selecteds [i] = false;
			}
		}
	}
}
