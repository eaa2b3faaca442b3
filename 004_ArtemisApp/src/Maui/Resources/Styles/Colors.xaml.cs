/*
 * Code-behind for a XAML resource dictionary; construction loads its markup-defined entries.
 */
using Microsoft.Maui.Controls;

namespace Maui.Resources.Styles;

public partial class Colors : ResourceDictionary
{
	public Colors()
	{
		// Without this call the dictionary stays empty.
		InitializeComponent();
	}
}
