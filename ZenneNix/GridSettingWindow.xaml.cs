/*
 * Dialog over a GridSettingVM that checks three text boxes before accepting: opacity from 0.1 to
 * 1, and grid and main grid as whole numbers of at least 1. The first failing box gets focus and
 * the dialog stays open; only when all pass does it close with DialogResult true. The colour
 * button writes "#RRGGBB" into VM.Color.
 */
using System;
using System.Windows;

namespace ZenneNix
{
	/// <summary>
	/// Interaction logic for GridSettingWindow.xaml
	/// </summary>
	public partial class GridSettingWindow : Window
	{
		public SYMETROCustomControls.model.GridSettingVM VM { get; set; }

		public GridSettingWindow()
		{
			InitializeComponent();
			Loaded += GridSettingWindow_Loaded;
		}

		private void GridSettingWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// VM is bound at load, so the caller must set it before showing the window.
			this.DataContext = VM;
		}

		private void OnOK(object sender, RoutedEventArgs e)
		{
			// opacity check
			var opacityTxt = this.opacity.Text.Trim();
			if (opacityTxt.Length == 0)
			{
				this.opacity.Focus();
				return;
			}
			double num = 0;
			if (!Double.TryParse(opacityTxt, out num))
			{
				this.opacity.Focus();
				return;
			}
			// Both ends are accepted, so 0.1 and 1 pass while 0.05 fails.
			if (num < 0.1 || num > 1)
			{
				this.opacity.Focus();
				return;
			}

			// grid check
			var gridTxt = this.grid.Text.Trim();
			var grid = 0;
			if (!Int32.TryParse(gridTxt, out grid))
			{
				this.grid.Focus();
				return;
			}
			if (grid < 1)
			{
				this.grid.Focus();
				return;
			}

			// main grid check
			int mg;
			var mgTxt = this.main.Text.Trim();
			if (!Int32.TryParse(mgTxt, out mg))
			{
				this.main.Focus();
				return;
			}
			if (mg < 1)
			{
				this.main.Focus();
				return;
			}

			this.DialogResult = true;
			this.Close();
		}

		private void OnColorChange(object sender, RoutedEventArgs e)
		{
			using (var colorDialog = new System.Windows.Forms.ColorDialog())
			{
				if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					var clr = colorDialog.Color;
					var col = String.Format("#{0:X2}{1:X2}{2:X2}", clr.R, clr.G, clr.B);
					this.VM.Color = col;
				}
			}
		}
	}
}
