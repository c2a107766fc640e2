/*
 * Markup extension that returns the localized string for a key from the application model. When a
 * main window exists and is in design mode, the key is not stored, so a fixed placeholder string
 * is shown instead.
 */
using System; 
using System.Windows;
using System.Windows.Markup;

namespace DalnoLor
{
	/// <summary>言語ファイルから文字列を取得する</summary>
	[MarkupExtensionReturnType(typeof(string))]
	public class XamlLangLoader : MarkupExtension
	{
		public XamlLangLoader(string keyIds)
		{
			// Design Mode 対応
			if ( Application.Current.MainWindow != null )
			{
				if ( !System.ComponentModel.DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow) )
				{
					KeyIDS = keyIds;
				}
			}
			else
			{
				KeyIDS = keyIds;
			}
		}
		private string KeyIDS;

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if ( KeyIDS == null )
			{
				return "ローカライズ対象文字列";
			}
			return App.GetAbsoluteModel().GetString(KeyIDS);
		}

	}

}
