/*
 * A dialog for the properties of a keymap, stored as one Keymaps row per Name. The owner calls
 * LoadKMaps to list the stored names; picking one copies that row into the fields, while typing a
 * new name leaves them as they are. OK writes every field under the name shown, updating the row
 * if it exists and inserting it otherwise. Each step opens the connection and closes it, either
 * directly or through CommandBehavior.CloseConnection on its reader.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Keymap
{
	/// Form to enter the properties of a new keymap, or to choose a stored keymap and change them
	public class PropertiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.ComboBox comboName;
		private System.Windows.Forms.Label lblFont;
		private System.Windows.Forms.TextBox textFont;
		private System.Windows.Forms.Label lblRangeFrom;
		private System.Windows.Forms.NumericUpDown numRangeFrom;
		private System.Windows.Forms.Label lblRangeTo;
		private System.Windows.Forms.NumericUpDown numRangeTo;
		private System.Windows.Forms.Label lblHelper;
		private System.Windows.Forms.TextBox textHelper;
		private System.Windows.Forms.Label lblLanguage;
		private System.Windows.Forms.TextBox textLanguage;
		private System.Windows.Forms.Label lblComments;
		private System.Windows.Forms.TextBox textComments;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Data.OleDb.OleDbConnection oleDbConnection;
		private System.Data.OleDb.OleDbCommand oleDbSelectNames;
		private System.Data.OleDb.OleDbCommand oleDbSelect;
		private System.Data.OleDb.OleDbCommand oleDbUpdate;
		private System.Data.OleDb.OleDbCommand oleDbInsert;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PropertiesForm()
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
			this.lblName = new System.Windows.Forms.Label();
			this.comboName = new System.Windows.Forms.ComboBox();
			this.lblFont = new System.Windows.Forms.Label();
			this.textFont = new System.Windows.Forms.TextBox();
			this.lblRangeFrom = new System.Windows.Forms.Label();
			this.numRangeFrom = new System.Windows.Forms.NumericUpDown();
			this.lblRangeTo = new System.Windows.Forms.Label();
			this.numRangeTo = new System.Windows.Forms.NumericUpDown();
			this.lblHelper = new System.Windows.Forms.Label();
			this.textHelper = new System.Windows.Forms.TextBox();
			this.lblLanguage = new System.Windows.Forms.Label();
			this.textLanguage = new System.Windows.Forms.TextBox();
			this.lblComments = new System.Windows.Forms.Label();
			this.textComments = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.oleDbConnection = new System.Data.OleDb.OleDbConnection();
			this.oleDbSelectNames = new System.Data.OleDb.OleDbCommand();
			this.oleDbSelect = new System.Data.OleDb.OleDbCommand();
			this.oleDbUpdate = new System.Data.OleDb.OleDbCommand();
			this.oleDbInsert = new System.Data.OleDb.OleDbCommand();
			((System.ComponentModel.ISupportInitialize)(this.numRangeFrom)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numRangeTo)).BeginInit();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(12, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(90, 16);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "&Name";
			// 
			// comboName
			// 
			this.comboName.Location = new System.Drawing.Point(110, 12);
			this.comboName.Name = "comboName";
			this.comboName.Size = new System.Drawing.Size(240, 21);
			this.comboName.TabIndex = 1;
			this.comboName.SelectedIndexChanged += new System.EventHandler(this.comboName_SelectedIndexChanged);
			// 
			// lblFont
			// 
			this.lblFont.Location = new System.Drawing.Point(12, 43);
			this.lblFont.Name = "lblFont";
			this.lblFont.Size = new System.Drawing.Size(90, 16);
			this.lblFont.TabIndex = 2;
			this.lblFont.Text = "&Font";
			// 
			// textFont
			// 
			this.textFont.Location = new System.Drawing.Point(110, 40);
			this.textFont.Name = "textFont";
			this.textFont.Size = new System.Drawing.Size(240, 20);
			this.textFont.TabIndex = 3;
			this.textFont.Text = "";
			// 
			// lblRangeFrom
			// 
			this.lblRangeFrom.Location = new System.Drawing.Point(12, 71);
			this.lblRangeFrom.Name = "lblRangeFrom";
			this.lblRangeFrom.Size = new System.Drawing.Size(90, 16);
			this.lblRangeFrom.TabIndex = 4;
			this.lblRangeFrom.Text = "Range F&rom (hex)";
			// 
			// numRangeFrom
			// 
			this.numRangeFrom.Hexadecimal = true;
			this.numRangeFrom.Location = new System.Drawing.Point(110, 68);
			this.numRangeFrom.Maximum = new System.Decimal(0xFFFE);
			this.numRangeFrom.Name = "numRangeFrom";
			this.numRangeFrom.Size = new System.Drawing.Size(80, 20);
			this.numRangeFrom.TabIndex = 5;
			// 
			// lblRangeTo
			// 
			this.lblRangeTo.Location = new System.Drawing.Point(12, 99);
			this.lblRangeTo.Name = "lblRangeTo";
			this.lblRangeTo.Size = new System.Drawing.Size(90, 16);
			this.lblRangeTo.TabIndex = 6;
			this.lblRangeTo.Text = "Range &To (hex)";
			// 
			// numRangeTo
			// 
			this.numRangeTo.Hexadecimal = true;
			this.numRangeTo.Location = new System.Drawing.Point(110, 96);
			this.numRangeTo.Maximum = new System.Decimal(0xFFFE);
			this.numRangeTo.Name = "numRangeTo";
			this.numRangeTo.Size = new System.Drawing.Size(80, 20);
			this.numRangeTo.TabIndex = 7;
			// 
			// lblHelper
			// 
			this.lblHelper.Location = new System.Drawing.Point(12, 127);
			this.lblHelper.Name = "lblHelper";
			this.lblHelper.Size = new System.Drawing.Size(90, 16);
			this.lblHelper.TabIndex = 8;
			this.lblHelper.Text = "&Helper Keymap";
			// 
			// textHelper
			// 
			this.textHelper.Location = new System.Drawing.Point(110, 124);
			this.textHelper.Name = "textHelper";
			this.textHelper.Size = new System.Drawing.Size(240, 20);
			this.textHelper.TabIndex = 9;
			this.textHelper.Text = "";
			// 
			// lblLanguage
			// 
			this.lblLanguage.Location = new System.Drawing.Point(12, 155);
			this.lblLanguage.Name = "lblLanguage";
			this.lblLanguage.Size = new System.Drawing.Size(90, 16);
			this.lblLanguage.TabIndex = 10;
			this.lblLanguage.Text = "&Language";
			// 
			// textLanguage
			// 
			this.textLanguage.Location = new System.Drawing.Point(110, 152);
			this.textLanguage.Name = "textLanguage";
			this.textLanguage.Size = new System.Drawing.Size(240, 20);
			this.textLanguage.TabIndex = 11;
			this.textLanguage.Text = "";
			// 
			// lblComments
			// 
			this.lblComments.Location = new System.Drawing.Point(12, 183);
			this.lblComments.Name = "lblComments";
			this.lblComments.Size = new System.Drawing.Size(90, 16);
			this.lblComments.TabIndex = 12;
			this.lblComments.Text = "&Comments";
			// 
			// textComments
			// 
			this.textComments.Location = new System.Drawing.Point(110, 180);
			this.textComments.Multiline = true;
			this.textComments.Name = "textComments";
			this.textComments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textComments.Size = new System.Drawing.Size(240, 80);
			this.textComments.TabIndex = 13;
			this.textComments.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(194, 272);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 14;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(275, 272);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 15;
			this.btnCancel.Text = "&Cancel";
			// 
			// oleDbConnection
			// 
			this.oleDbConnection.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=Keymaps.mdb;Mode=Share Deny None";
			// 
			// oleDbSelectNames
			// 
			this.oleDbSelectNames.CommandText = "SELECT Name FROM Keymaps ORDER BY Name";
			this.oleDbSelectNames.Connection = this.oleDbConnection;
			// 
			// oleDbSelect
			// 
			this.oleDbSelect.CommandText = "SELECT Keymaps.* FROM Keymaps WHERE (Name = ?)";
			this.oleDbSelect.Connection = this.oleDbConnection;
			this.oleDbSelect.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
			// 
			// oleDbUpdate
			// 
			this.oleDbUpdate.CommandText = "UPDATE Keymaps SET FontName = ?, RangeFrom = ?, RangeTo = ?, HelperKMap = ?, KMapLanguage = ?, Comm" +
				"ents = ? WHERE (Name = ?)";
			this.oleDbUpdate.Connection = this.oleDbConnection;
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("FontName", System.Data.OleDb.OleDbType.VarWChar, 255, "FontName"));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("RangeFrom", System.Data.OleDb.OleDbType.Integer, 0, "RangeFrom"));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("RangeTo", System.Data.OleDb.OleDbType.Integer, 0, "RangeTo"));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("HelperKMap", System.Data.OleDb.OleDbType.VarWChar, 255, "HelperKMap"));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapLanguage", System.Data.OleDb.OleDbType.VarWChar, 255, "KMapLanguage"));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("Comments", System.Data.OleDb.OleDbType.VarWChar, 0, "Comments"));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
			// 
			// oleDbInsert
			// 
			this.oleDbInsert.CommandText = "INSERT INTO Keymaps (FontName, RangeFrom, RangeTo, HelperKMap, KMapLanguage, Comments, Name) VALUES " +
				"(?, ?, ?, ?, ?, ?, ?)";
			this.oleDbInsert.Connection = this.oleDbConnection;
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("FontName", System.Data.OleDb.OleDbType.VarWChar, 255, "FontName"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("RangeFrom", System.Data.OleDb.OleDbType.Integer, 0, "RangeFrom"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("RangeTo", System.Data.OleDb.OleDbType.Integer, 0, "RangeTo"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("HelperKMap", System.Data.OleDb.OleDbType.VarWChar, 255, "HelperKMap"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapLanguage", System.Data.OleDb.OleDbType.VarWChar, 255, "KMapLanguage"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("Comments", System.Data.OleDb.OleDbType.VarWChar, 0, "Comments"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
			// 
			// PropertiesForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(362, 305);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnOK,
																		  this.textComments,
																		  this.lblComments,
																		  this.textLanguage,
																		  this.lblLanguage,
																		  this.textHelper,
																		  this.lblHelper,
																		  this.numRangeTo,
																		  this.lblRangeTo,
																		  this.numRangeFrom,
																		  this.lblRangeFrom,
																		  this.textFont,
																		  this.lblFont,
																		  this.comboName,
																		  this.lblName});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertiesForm";
			this.Text = "Keymap Properties";
			((System.ComponentModel.ISupportInitialize)(this.numRangeFrom)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numRangeTo)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The name the properties are stored under.
		/// </summary>
		public string KMapName
		{
			// Text rather than SelectedItem, so a newly typed name counts as well as a chosen one.
			get { return comboName.Text ; }
		}

		/// <summary>
		/// Lists the stored keymaps in the name field; choosing one shows its properties.
		/// </summary>
		public void LoadKMaps()
		{
			oleDbConnection.Open() ;
			// CloseConnection makes r.Close() also close the connection, which is why no separate
			// Close follows.
			System.Data.OleDb.OleDbDataReader r = oleDbSelectNames.ExecuteReader(CommandBehavior.CloseConnection) ;
			while (r.Read())
			{
				comboName.Items.Add(r["Name"].ToString()) ;
			}
			r.Close() ;
		}

		private void comboName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Selecting an item needs the connection closed beforehand, since this handler opens
			// it again.
			oleDbSelect.Parameters["Name"].Value = comboName.SelectedItem.ToString() ;
			oleDbConnection.Open() ;
			System.Data.OleDb.OleDbDataReader r = oleDbSelect.ExecuteReader(CommandBehavior.CloseConnection) ;
			// With no matching row the fields keep whatever they showed before.
			if (r.Read())
			{
				textFont.Text = r["FontName"].ToString() ;
				// The casts unbox, so the columns must come back as Int32; a value above 0xFFFE,
				// the control's Maximum, makes the assignment throw.
				numRangeFrom.Value = (int) r["RangeFrom"] ;
				numRangeTo.Value = (int) r["RangeTo"] ;
				textHelper.Text = r["HelperKMap"].ToString() ;
				textLanguage.Text = r["KMapLanguage"].ToString() ;
				textComments.Text = r["Comments"].ToString() ;
			}
			r.Close() ;
		}

		/// <summary>
		/// The row of that name is updated, else a new one is added. An empty name is refused and the
		/// dialog stays open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (KMapName.Length == 0)
			{
				MessageBox.Show("Please enter a name for the keymap.", "Keymap Properties", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning) ;
				return ;
			}
			foreach (System.Data.OleDb.OleDbCommand command in new System.Data.OleDb.OleDbCommand[] {oleDbUpdate, oleDbInsert})
			{
				command.Parameters["FontName"].Value = textFont.Text ;
				// The controls show hex: entering 900 stores 0x900, which is 2304; the cast from
				// decimal fits, as the range stops at 0xFFFE.
				command.Parameters["RangeFrom"].Value = (int) numRangeFrom.Value ;
				command.Parameters["RangeTo"].Value = (int) numRangeTo.Value ;
				command.Parameters["HelperKMap"].Value = textHelper.Text ;
				command.Parameters["KMapLanguage"].Value = textLanguage.Text ;
				command.Parameters["Comments"].Value = textComments.Text ;
				command.Parameters["Name"].Value = KMapName ;
			}
			oleDbConnection.Open() ;
			// Zero rows updated means no keymap has this name yet, so the same values are inserted
			// as a new row.
			if (oleDbUpdate.ExecuteNonQuery() == 0)
			{
				oleDbInsert.ExecuteNonQuery() ;
			}
			oleDbConnection.Close() ;
			// Setting DialogResult closes the modal dialog with OK; KMapName can then be read by
			// the owner.
			this.DialogResult = DialogResult.OK ;
		}
	}
}
