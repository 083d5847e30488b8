/*
 * Marks module types; BaseViewModel.GetTools collects the types that carry it from tool
 * assemblies.
 */
using System;

namespace LightMVVM.Helpers
{
	public class ModuleAttribute : Attribute
	{
		public string NameModul { get; set; }
		public string Category { get; set; }
		public string Description { get; set; }
		public string Version { get; set; }
	}
}
