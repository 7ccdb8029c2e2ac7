/*
 * A dialog for one string of font glyphs in one keymap: the constructor shows the glyphs in the
 * keymap's font at 36 points, Load fills the character-type list and any stored mapping, and OK
 * writes the transliteration and chosen type back to the Mappings table. Each database step opens
 * the shared connection and closes it before returning. charTypeIDs and the combo's items are
 * filled together, so a combo index doubles as an index into charTypeIDs.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Keymap
{
	/// Form to give glyphs of a keymap their transliteration and character type
	public class MappingsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblGlyphs;
		private System.Windows.Forms.Label lblTrans;
		private System.Windows.Forms.TextBox textTrans;
		private System.Windows.Forms.Label lblHelperTrans;
		private System.Windows.Forms.Label lblCharType;
		private System.Windows.Forms.ComboBox comboCharType;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Data.OleDb.OleDbConnection oleDbConnection;
		private System.Data.OleDb.OleDbCommand oleDbCharTypes;
		private System.Data.OleDb.OleDbCommand oleDbSelectMapping;
		private System.Data.OleDb.OleDbCommand oleDbUpdate;
		private System.Data.OleDb.OleDbCommand oleDbInsert;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// kmapID and fontChars together pick the one Mappings row that the select, update and
		/// insert all address; StrComp with 0 compares binary, so glyph strings differing only in
		/// case are separate rows.
		/// </summary>
		private int kmapID;
		private string fontChars;
		/// <summary>
		/// An empty string turns the helper preview off; textTrans_TextChanged reads its Length, so
		/// the caller passes a string, not null.
		/// </summary>
		private string helperKMap;
		/// <summary>
		/// The CharTypes ID of each item of comboCharType, at the same index.
		/// </summary>
		private System.Collections.ArrayList charTypeIDs = new System.Collections.ArrayList();

		public MappingsForm(int kmapID, string fontName, string strGlyphs, string helperKMap)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.kmapID = kmapID ;
			this.fontChars = strGlyphs ;
			this.helperKMap = helperKMap ;
			lblGlyphs.Font = new System.Drawing.Font(fontName, 36) ;
			lblGlyphs.Text = strGlyphs ;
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
			this.lblGlyphs = new System.Windows.Forms.Label();
			this.lblTrans = new System.Windows.Forms.Label();
			this.textTrans = new System.Windows.Forms.TextBox();
			this.lblHelperTrans = new System.Windows.Forms.Label();
			this.lblCharType = new System.Windows.Forms.Label();
			this.comboCharType = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.oleDbConnection = new System.Data.OleDb.OleDbConnection();
			this.oleDbCharTypes = new System.Data.OleDb.OleDbCommand();
			this.oleDbSelectMapping = new System.Data.OleDb.OleDbCommand();
			this.oleDbUpdate = new System.Data.OleDb.OleDbCommand();
			this.oleDbInsert = new System.Data.OleDb.OleDbCommand();
			this.SuspendLayout();
			// 
			// lblGlyphs
			// 
			this.lblGlyphs.BackColor = System.Drawing.Color.White;
			this.lblGlyphs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblGlyphs.Location = new System.Drawing.Point(12, 12);
			this.lblGlyphs.Name = "lblGlyphs";
			this.lblGlyphs.Size = new System.Drawing.Size(268, 80);
			this.lblGlyphs.TabIndex = 0;
			this.lblGlyphs.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblTrans
			// 
			this.lblTrans.Location = new System.Drawing.Point(12, 107);
			this.lblTrans.Name = "lblTrans";
			this.lblTrans.Size = new System.Drawing.Size(90, 16);
			this.lblTrans.TabIndex = 1;
			this.lblTrans.Text = "&Transliteration";
			// 
			// textTrans
			// 
			this.textTrans.Location = new System.Drawing.Point(110, 104);
			this.textTrans.Name = "textTrans";
			this.textTrans.Size = new System.Drawing.Size(170, 20);
			this.textTrans.TabIndex = 2;
			this.textTrans.Text = "";
			this.textTrans.TextChanged += new System.EventHandler(this.textTrans_TextChanged);
			// 
			// lblHelperTrans
			// 
			this.lblHelperTrans.Location = new System.Drawing.Point(110, 128);
			this.lblHelperTrans.Name = "lblHelperTrans";
			this.lblHelperTrans.Size = new System.Drawing.Size(170, 16);
			this.lblHelperTrans.TabIndex = 3;
			// 
			// lblCharType
			// 
			this.lblCharType.Location = new System.Drawing.Point(12, 153);
			this.lblCharType.Name = "lblCharType";
			this.lblCharType.Size = new System.Drawing.Size(90, 16);
			this.lblCharType.TabIndex = 4;
			this.lblCharType.Text = "Character T&ype";
			// 
			// comboCharType
			// 
			this.comboCharType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCharType.Location = new System.Drawing.Point(110, 150);
			this.comboCharType.Name = "comboCharType";
			this.comboCharType.Size = new System.Drawing.Size(170, 21);
			this.comboCharType.TabIndex = 5;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(124, 186);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(205, 186);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "&Cancel";
			// 
			// oleDbConnection
			// 
			this.oleDbConnection.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=Keymaps.mdb;Mode=Share Deny None";
			// 
			// oleDbCharTypes
			// 
			this.oleDbCharTypes.CommandText = "SELECT * FROM CharTypes ORDER BY CharType";
			this.oleDbCharTypes.Connection = this.oleDbConnection;
			// 
			// oleDbSelectMapping
			// 
			this.oleDbSelectMapping.CommandText = "SELECT * FROM Mappings WHERE (StrComp(FontChars, ?, 0) = 0) AND (KMapID = ?)";
			this.oleDbSelectMapping.Connection = this.oleDbConnection;
			this.oleDbSelectMapping.Parameters.Add(new System.Data.OleDb.OleDbParameter("FontChars", System.Data.OleDb.OleDbType.Variant));
			this.oleDbSelectMapping.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapID", System.Data.OleDb.OleDbType.Integer));
			// 
			// oleDbUpdate
			// 
			this.oleDbUpdate.CommandText = "UPDATE Mappings SET TransChars = ?, CharType = ? WHERE (StrComp(FontChars, ?, 0) = 0) AND (KMapID = ?)";
			this.oleDbUpdate.Connection = this.oleDbConnection;
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("TransChars", System.Data.OleDb.OleDbType.VarWChar, 255, "TransChars"));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("CharType", System.Data.OleDb.OleDbType.Integer, 0, "CharType"));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("FontChars", System.Data.OleDb.OleDbType.Variant));
			this.oleDbUpdate.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapID", System.Data.OleDb.OleDbType.Integer, 0, "KMapID"));
			// 
			// oleDbInsert
			// 
			this.oleDbInsert.CommandText = "INSERT INTO Mappings (TransChars, CharType, FontChars, KMapID) VALUES (?, ?, ?, ?)";
			this.oleDbInsert.Connection = this.oleDbConnection;
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("TransChars", System.Data.OleDb.OleDbType.VarWChar, 255, "TransChars"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("CharType", System.Data.OleDb.OleDbType.Integer, 0, "CharType"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("FontChars", System.Data.OleDb.OleDbType.VarWChar, 255, "FontChars"));
			this.oleDbInsert.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapID", System.Data.OleDb.OleDbType.Integer, 0, "KMapID"));
			// 
			// MappingsForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 219);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnOK,
																		  this.comboCharType,
																		  this.lblCharType,
																		  this.lblHelperTrans,
																		  this.textTrans,
																		  this.lblTrans,
																		  this.lblGlyphs});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MappingsForm";
			this.Text = "Mappings";
			this.Load += new System.EventHandler(this.MappingsForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Lists the character types and shows the stored mapping of these font characters, if any.
		/// </summary>
		private void MappingsForm_Load(object sender, System.EventArgs e)
		{
			// One open covers both readers; the first reader is closed before the second command
			// runs on the same connection.
			oleDbConnection.Open() ;
			System.Data.OleDb.OleDbDataReader r = oleDbCharTypes.ExecuteReader() ;
			while (r.Read())
			{
				charTypeIDs.Add(r["ID"]) ;
				comboCharType.Items.Add(r["CharType"].ToString()) ;
			}
			r.Close() ;
			// The first type listed becomes the default for glyphs that have no stored mapping
			// yet.
			comboCharType.SelectedIndex = 0 ;
			// Values are set by name, but the ? placeholders take them in the order the parameters
			// were added: FontChars, then KMapID.
			oleDbSelectMapping.Parameters["FontChars"].Value = fontChars ;
			oleDbSelectMapping.Parameters["KMapID"].Value = kmapID ;
			r = oleDbSelectMapping.ExecuteReader() ;
			if (r.Read())
			{
				// Setting Text raises TextChanged, so the helper preview is filled for a stored
				// mapping too.
				textTrans.Text = r["TransChars"].ToString() ;
				// IndexOf compares the stored CharType with the boxed IDs by Equals, so both must
				// be the same numeric type; an ID not in the list gives -1 and leaves no type
				// selected.
				comboCharType.SelectedIndex = charTypeIDs.IndexOf(r["CharType"]) ;
			}
			r.Close() ;
			oleDbConnection.Close() ;
		}

		/// <summary>
		/// With a helper keymap the transliteration is shown converted through it as well.
		/// </summary>
		private void textTrans_TextChanged(object sender, System.EventArgs e)
		{
			if (helperKMap.Length != 0)
			{
				System.Text.StringBuilder str = new System.Text.StringBuilder(255);
				// AksTranslitExW writes its result into the builder, which starts with room for
				// 255 characters.
				Aksharamala.AksUtils.AksTranslitExW(helperKMap, textTrans.Text, str);
				lblHelperTrans.Text = str.ToString() ;
			}
		}

		/// <summary>
		/// The mapping of these font characters is updated, else a new one is added. An empty
		/// transliteration is refused and the dialog stays open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (textTrans.Text.Length == 0)
			{
				MessageBox.Show("Please enter a transliteration.", "Mappings", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning) ;
				return ;
			}
			// Both commands get the same four values, so whichever of them runs is fully bound.
			foreach (System.Data.OleDb.OleDbCommand command in new System.Data.OleDb.OleDbCommand[] {oleDbUpdate, oleDbInsert})
			{
				command.Parameters["TransChars"].Value = textTrans.Text ;
				command.Parameters["CharType"].Value = charTypeIDs[comboCharType.SelectedIndex] ;
				command.Parameters["FontChars"].Value = fontChars ;
				command.Parameters["KMapID"].Value = kmapID ;
			}
			oleDbConnection.Open() ;
			// ExecuteNonQuery returns the count of rows changed: saving these glyphs the first
			// time updates 0 rows and inserts one, saving them again updates 1 and skips the
			// insert.
			if (oleDbUpdate.ExecuteNonQuery() == 0)
			{
				oleDbInsert.ExecuteNonQuery() ;
			}
			oleDbConnection.Close() ;
			// Setting DialogResult closes the modal dialog and returns OK to ShowDialog.
			this.DialogResult = DialogResult.OK ;
		}
	}
}
