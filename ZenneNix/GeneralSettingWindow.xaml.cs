/*
 * Dialog that edits the cell, icon and name settings of a landscape Layout and, when one is given,
 * a portrait Layout. The caller sets layout, and optionally layoutV, before showing it; Loaded
 * binds them to the two tabs and drops the portrait tab when layoutV is null. OK validates every
 * field, landscape tab first, and only then parses the text boxes into the Layout objects and
 * closes with DialogResult true. The colour buttons write a "#RRGGBB" string straight into the
 * layout's name block and rebind its tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SYMETROCustomControls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using Newtonsoft.Json;
using SYMETROCustomControls.model;
using Microsoft.Win32;
using ZenneNix.Helper;
using ZenneNix.Model;
using System.Windows.Media.Animation;

namespace ZenneNix
{
	/// <summary>
	/// Interaction logic for GeneralSettingWindow.xaml
	/// </summary>
	public partial class GeneralSettingWindow : Window
	{
		/// <summary>
		/// Landscape layout: UpdateModelSub and OnColorChange dereference it without a null check.
		/// </summary>
		public Layout layout { get; set; }
		/// <summary>
		/// Portrait layout. Null means there is none, which removes the second tab and skips its
		/// validation and update.
		/// </summary>
		public Layout layoutV { get; set; }

		public GeneralSettingWindow()
		{
			InitializeComponent();
			Loaded += GeneralSettingWindow_Loaded;
		}

		private void GeneralSettingWindow_Loaded(object sender, RoutedEventArgs e)
		{
			var itemsource = new string[]{
				"scale_aspect_fill", "scale_aspect_fit"
			};
			Array.ForEach(itemsource, (s) =>
			{
				this.ContentMode.Items.Add(s);
				this.ContentModeV.Items.Add(s);
			});
			// Index 1 preselects "scale_aspect_fit" in both combo boxes; the selected text is what
			// gets stored as content_mode.
			this.ContentMode.SelectedIndex = 1;
			this.ContentModeV.SelectedIndex = 1;
			this.Landscape.DataContext = layout;
			this.Portrait.DataContext = layoutV;

			if (layoutV is null)
			{
				// Removing index 1 leaves only the landscape tab, and OnClick's switch to tab 1 is
				// guarded by the same null test.
				this.Tab.Items.RemoveAt(1);
			}
		}

		/// <summary>
		/// Accepts whole numbers from 1 to 2048 after trimming, e.g. " 64 " passes while "0" and
		/// "2049" fail. On failure the text is selected and the box focused, so the user sees which
		/// field to correct.
		/// </summary>
		private bool ValidateInt(TextBox control)
		{
			var str = control.Text.Trim();
			int num = 0;
			if (!int.TryParse(str, out num))
			{
				control.SelectAll();
				control.Focus();
				return false;
			}
			if (num < 1 || num > 2048)
			{
				control.SelectAll();
				control.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same as ValidateInt but allows 0, giving a range of 0 to 2048 for position offsets.
		/// </summary>
		private bool ValidateIntWithZero(TextBox control)
		{
			var str = control.Text.Trim();
			int num = 0;
			if (!int.TryParse(str, out num))
			{
				control.SelectAll();
				control.Focus();
				return false;
			}
			if (num < 0 || num > 2048)
			{
				control.SelectAll();
				control.Focus();
				return false;
			}
			return true;
		}

		private void OnClick(object sender, RoutedEventArgs e)
		{
			// Each tab is selected before its fields are checked, so a failing box is on the
			// visible tab when it takes focus; checking stops at the first failure.
			this.Tab.SelectedIndex = 0;
			if (!ValidateInt(this.CellWidth))
			{
				// With the event handled and DialogResult unset, the dialog stays open.
				e.Handled = true;
				return;
			}
			if (!ValidateInt(this.CellHeight))
			{
				e.Handled = true;
				return;
			}

			if (!ValidateInt(this.IconWidth))
			{
				e.Handled = true;
				return;
			}
			if (!ValidateInt(this.IconHeight))
			{
				e.Handled = true;
				return;
			}
			if (!ValidateIntWithZero(this.IconPositionX))
			{
				e.Handled = true;
				return;
			}
			if (!ValidateIntWithZero(this.IconPositionY))
			{
				e.Handled = true;
				return;
			}

			if (!ValidateInt(this.NameWidth))
			{
				e.Handled = true;
				return;
			}
			if (!ValidateInt(this.NameHeight))
			{
				e.Handled = true;
				return;
			}
			if (!ValidateIntWithZero(this.NamePositionX))
			{
				e.Handled = true;
				return;
			}
			if (!ValidateIntWithZero(this.NamePositionY))
			{
				e.Handled = true;
				return;
			}
			if (!ValidateInt(this.fontSize))
			{
				e.Handled = true;
				return;
			}

			if (layoutV != null)
			{
				this.Tab.SelectedIndex = 1;
				if (!ValidateInt(this.CellWidthV))
				{
					e.Handled = true;
					return;
				}
				if (!ValidateInt(this.CellHeightV))
				{
					e.Handled = true;
					return;
				}

				if (!ValidateInt(this.IconWidthV))
				{
					e.Handled = true;
					return;
				}
				if (!ValidateInt(this.IconHeightV))
				{
					e.Handled = true;
					return;
				}
				if (!ValidateIntWithZero(this.IconPositionXV))
				{
					e.Handled = true;
					return;
				}
				if (!ValidateIntWithZero(this.IconPositionYV))
				{
					e.Handled = true;
					return;
				}

				if (!ValidateInt(this.NameWidthV))
				{
					e.Handled = true;
					return;
				}
				if (!ValidateInt(this.NameHeightV))
				{
					e.Handled = true;
					return;
				}
				if (!ValidateIntWithZero(this.NamePositionXV))
				{
					e.Handled = true;
					return;
				}
				if (!ValidateIntWithZero(this.NamePositionYV))
				{
					e.Handled = true;
					return;
				}
				if (!ValidateInt(this.fontSizeV))
				{
					e.Handled = true;
					return;
				}
			}

			// The model is written only after every field has passed, so the GetInt parses never
			// see text that failed validation.
			UpdateModel();
			this.DialogResult = true;
			this.Close();

		}

		void UpdateModel()
		{
			this.UpdateModelSub(layout);
			this.UpdateModelSubV(layoutV);
		}

		/// <summary>
		/// Writes the landscape tab's fields into the cell and icon, and into the name block only
		/// when the layout has one.
		/// </summary>
		void UpdateModelSub(Layout layout)
		{
			var cell = layout.cell;
			cell.width = GetInt(CellWidth.Text);
			cell.height = GetInt(CellHeight.Text);
			var icon = layout.icon;
			icon.height = GetInt(IconHeight.Text);
			icon.width = GetInt(IconWidth.Text);
			icon.position_x = GetInt(IconPositionX.Text);
			icon.position_y = GetInt(IconPositionY.Text);
			icon.content_mode = ContentMode.SelectedValue.ToString();

			var name = layout.name;
			if (name != null)
			{
				name.height = GetInt(NameHeight.Text);
				name.width = GetInt(NameWidth.Text);
				name.position_x = GetInt(NamePositionX.Text);
				name.position_y = GetInt(NamePositionY.Text);
				name.font_size = GetInt(fontSize.Text);
				name.color = color.Text;
			}

		}

		void UpdateModelSubV(Layout layout)
		{
			if (layout == null)
			{
				return;
			}
			var cell = layout.cell;
			cell.width = GetInt(CellWidthV.Text);
			cell.height = GetInt(CellHeightV.Text);
			var icon = layout.icon;
			icon.height = GetInt(IconHeightV.Text);
			icon.width = GetInt(IconWidthV.Text);
			icon.position_x = GetInt(IconPositionXV.Text);
			icon.position_y = GetInt(IconPositionYV.Text);
			icon.content_mode = ContentModeV.SelectedValue.ToString();

			var name = layout.name;
			if (name != null)
			{
				name.height = GetInt(NameHeightV.Text);
				name.width = GetInt(NameWidthV.Text);
				name.position_x = GetInt(NamePositionXV.Text);
				name.position_y = GetInt(NamePositionYV.Text);
				name.font_size = GetInt(fontSizeV.Text);
				name.color = colorV.Text;
			}

		}

		/// <summary>
		/// Int32.Parse's default style allows surrounding whitespace, so the untrimmed box text
		/// parses the same as the trimmed text that was validated.
		/// </summary>
		int GetInt(String value)
		{
			return Int32.Parse(value);
		}

		private void OnColorChange(object sender, RoutedEventArgs e)
		{
			using (var colorDialog = new System.Windows.Forms.ColorDialog())
			{
				if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					var clr = colorDialog.Color;
					// Builds uppercase hex "#RRGGBB" from the chosen colour, e.g. R 255, G 128, B
					// 0 gives "#FF8000".
					var col = String.Format("#{0:X2}{1:X2}{2:X2}", clr.R, clr.G, clr.B);
					// A layout without the optional name block has no color to write.
					if (layout.name != null)
					{
						layout.name.color = col;
					}
					this.color.Text = col;
					// Setting DataContext to null and back makes the tab's bindings re-read
					// layout.
					this.Landscape.DataContext = null;
					this.Landscape.DataContext = layout;
				}
			}
		}

		/// <summary>
		/// Same as OnColorChange but for the portrait tab: it writes to layoutV, colorV and
		/// Portrait.
		/// </summary>
		private void OnColorChangeL(object sender, RoutedEventArgs e)
		{
			using (var colorDialog = new System.Windows.Forms.ColorDialog())
			{
				if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					var clr = colorDialog.Color;
					var col = String.Format("#{0:X2}{1:X2}{2:X2}", clr.R, clr.G, clr.B);
					if (layoutV.name != null)
					{
						layoutV.name.color = col;
					}
					this.colorV.Text = col;
					this.Portrait.DataContext = null;
					this.Portrait.DataContext = layoutV;
				}
			}
		}
	}
}
