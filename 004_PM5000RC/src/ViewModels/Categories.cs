/*
 * Pairs one ECategory value with a sequence of Commands objects, set through the constructor or
 * the public properties.
 */
using System.Collections.Generic;
using PM5000ET.Core;

namespace PM5000RC.ViewModels
{
	public class Categories
	{
		private ECategory _category;
		private IEnumerable<Commands> _item;

		public ECategory Category
		{
			get { return _category; }
			set { _category = value; }
		}


		public IEnumerable<Commands> Item
		{
			get { return _item; }
			set { _item = value; }
		}

		public Categories(ECategory cat, IEnumerable<Commands> items)
		{
			Category = cat;
			Item = items;
		}
	}
}
