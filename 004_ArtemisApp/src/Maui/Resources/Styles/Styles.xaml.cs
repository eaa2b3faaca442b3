/*
 * Code-behind for the shared Styles resource dictionary; the constructor loads its XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Maui.Resources.Styles;

public partial class Styles : ResourceDictionary
{
	public Styles()
	{
		InitializeComponent();
	}
}
