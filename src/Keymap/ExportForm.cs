/*
 * Dialog where the user picks a regular or reverse-literation keymap and two icon numbers before
 * export. On Load it loads Akshar.exe, or Aksharamala.exe if that fails, and probes numbered icon
 * resources. Each icon found goes into the image list, and its number goes into both combos at the
 * same moment, so a combo index is also an image index. The combos are owner-drawn from that list.
 * The caller reads the DialogResult (Yes for Save, OK for Save & Run, Cancel) and then calls
 * exportOptions.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Keymap
{
	/// Form to enter export options before converting a keymap to executables
	public class ExportForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnSaveRun;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.RadioButton radioReverslit;
		private System.Windows.Forms.ComboBox comboIconEn;
		private System.Windows.Forms.Label lblEnabled;
		private System.Windows.Forms.Label lblDisabled;
		private System.Windows.Forms.ComboBox comboIconDi;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ImageList imageListIcons;
		private System.Windows.Forms.RadioButton radioRegular;

		/// <summary>
		/// Resource numbers from iconsBegin inclusive to iconsEnd exclusive, 3000 through 4999, are
		/// probed.
		/// </summary>
		private int iconsBegin = 3000;
		private int iconsEnd = 5000;

		public ExportForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnSaveRun = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.radioReverslit = new System.Windows.Forms.RadioButton();
			this.radioRegular = new System.Windows.Forms.RadioButton();
			this.comboIconEn = new System.Windows.Forms.ComboBox();
			this.lblEnabled = new System.Windows.Forms.Label();
			this.lblDisabled = new System.Windows.Forms.Label();
			this.comboIconDi = new System.Windows.Forms.ComboBox();
			this.imageListIcons = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// btnSave
			// 
			this.btnSave.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnSave.Location = new System.Drawing.Point(9, 160);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 6;
			this.btnSave.Text = "&Save";
			// 
			// btnSaveRun
			// 
			this.btnSaveRun.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnSaveRun.Location = new System.Drawing.Point(98, 160);
			this.btnSaveRun.Name = "btnSaveRun";
			this.btnSaveRun.Size = new System.Drawing.Size(96, 23);
			this.btnSaveRun.TabIndex = 7;
			this.btnSaveRun.Text = "Save && &Run";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(208, 160);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "&Cancel";
			// 
			// radioReverslit
			// 
			this.radioReverslit.Checked = true;
			this.radioReverslit.Location = new System.Drawing.Point(24, 34);
			this.radioReverslit.Name = "radioReverslit";
			this.radioReverslit.Size = new System.Drawing.Size(160, 24);
			this.radioReverslit.TabIndex = 1;
			this.radioReverslit.TabStop = true;
			this.radioReverslit.Text = "&Revers-literation Keymap";
			// 
			// radioRegular
			// 
			this.radioRegular.Location = new System.Drawing.Point(24, 9);
			this.radioRegular.Name = "radioRegular";
			this.radioRegular.Size = new System.Drawing.Size(160, 23);
			this.radioRegular.TabIndex = 0;
			this.radioRegular.Text = "Regular &Keymap";
			// 
			// comboIconEn
			// 
			this.comboIconEn.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboIconEn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboIconEn.ItemHeight = 24;
			this.comboIconEn.Location = new System.Drawing.Point(120, 72);
			this.comboIconEn.Name = "comboIconEn";
			this.comboIconEn.Size = new System.Drawing.Size(121, 30);
			this.comboIconEn.TabIndex = 3;
			this.comboIconEn.DrawItem += new DrawItemEventHandler(this.comboIcons_DrawItem);
			// 
			// lblEnabled
			// 
			this.lblEnabled.Location = new System.Drawing.Point(24, 79);
			this.lblEnabled.Name = "lblEnabled";
			this.lblEnabled.Size = new System.Drawing.Size(80, 16);
			this.lblEnabled.TabIndex = 2;
			this.lblEnabled.Text = "&Enabled Icon";
			// 
			// lblDisabled
			// 
			this.lblDisabled.Location = new System.Drawing.Point(24, 120);
			this.lblDisabled.Name = "lblDisabled";
			this.lblDisabled.Size = new System.Drawing.Size(80, 16);
			this.lblDisabled.TabIndex = 4;
			this.lblDisabled.Text = "&Disabled Icon";
			// 
			// comboIconDi
			// 
			this.comboIconDi.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboIconDi.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboIconDi.ItemHeight = 24;
			this.comboIconDi.Location = new System.Drawing.Point(120, 112);
			this.comboIconDi.Name = "comboIconDi";
			this.comboIconDi.Size = new System.Drawing.Size(121, 30);
			this.comboIconDi.TabIndex = 5;
			this.comboIconDi.DrawItem += new DrawItemEventHandler(this.comboIcons_DrawItem);
			// 
			// imageListIcons
			// 
			this.imageListIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageListIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ExportForm
			// 
			this.AcceptButton = this.btnSaveRun;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 189);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblDisabled,
																		  this.comboIconDi,
																		  this.lblEnabled,
																		  this.comboIconEn,
																		  this.radioRegular,
																		  this.radioReverslit,
																		  this.btnCancel,
																		  this.btnSaveRun,
																		  this.btnSave});
			this.Name = "ExportForm";
			this.Text = "Export Keymap";
			this.Load += new System.EventHandler(this.ExportForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void ExportForm_Load(object sender, System.EventArgs e)
		{
			// Open correct Akshar instance so that icons can be enumerated
			IntPtr hModule = SysWin32.Win32API.LoadLibrary("Akshar.exe");
			if ( hModule == IntPtr.Zero )
			{
				hModule = SysWin32.Win32API.LoadLibrary("Aksharamala.exe");
				// There is no else, since if it fails to find icons, it doesn't matter
			}

			// Load icons
			for ( int i = iconsBegin; i < iconsEnd; i++ )
			{
				// Get icon from aksharamala.exe resource
				IntPtr hIcon = SysWin32.Win32API.LoadImage(hModule, "#" + i.ToString(), SysWin32.Win32API.IMAGE_ICON, 
					16, 16, 0);

				// Numbers with no icon are skipped, so combo entries can have gaps, e.g. 3000,
				// 3002.
				if ( ! IntPtr.Zero.Equals(hIcon) )
				{
					imageListIcons.Images.Add(System.Drawing.Icon.FromHandle(hIcon));
					comboIconEn.Items.Add(i);
					comboIconDi.Items.Add(i);
				}
			}

			SysWin32.Win32API.FreeLibrary(hModule);
		}

		private void comboIcons_DrawItem(object sender, DrawItemEventArgs e)
		{
			e.DrawBackground();
			e.DrawFocusRectangle();

			// An index of -1 (no item) gets only background and focus.
			if ( e.Index != -1 )
			{
				// Drawing image e.Index depends on the index alignment set up in Load. The +4
				// offset centres the 16 px icon in a 24 px item: (24 - 16) / 2 = 4.
				imageListIcons.Draw(e.Graphics, e.Bounds.X + 1, e.Bounds.Y + 4, e.Index);

				ComboBox combo = (ComboBox) sender;
				using (SolidBrush brush = new SolidBrush(e.ForeColor))
				{
					// Text starts after the 16 px icon, e.g. " => 3001".
					e.Graphics.DrawString(" => " + combo.Items[e.Index].ToString(), this.Font, 
						brush, e.Bounds.X + imageListIcons.ImageSize.Width, e.Bounds.Y + 4);
				}
			}
		}

		/// <summary>
		/// Reads the controls directly, so it is called after the dialog closes.
		/// </summary>
		public void exportOptions(out int iconEn, out int iconDi, out byte exportType)
		{
			// A combo with no icon chosen gives 0.
			iconEn = Convert.ToInt32(comboIconEn.SelectedItem);
			iconDi = Convert.ToInt32(comboIconDi.SelectedItem);
			// radioReverslit starts checked, so Reversliteraton is the default.
			exportType = (byte) (radioRegular.Checked == true ? KMapTypes.Regular : KMapTypes.Reversliteraton);
		}
	}
}
