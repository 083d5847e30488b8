/*
 * Bundles a command with a display name and an icon object for view-model command lists.
 */
using System;
using System.Windows.Input;

namespace LightMVVM.Helpers
{
	public class CommandWrapper
	{
		public ICommand Command { get; set; }
		public string NameCommand { get; set; }
        public Object Icon { get; set; }
	}
}
