/*
 * Windows Forms tool that turns a typed http URL into an IIS ADSI path, shows the IP restriction
 * list of that web directory through the IIsIPSecurity wrapper, and writes edits back. The status
 * bar text doubles as the current ADSI path: UpdateStatusBar rebuilds it from urlBox on load and
 * on every text change, and Query and Update read it from there. When GrantByDefault is on, the
 * text box holds the deny list, otherwise the grant list. Each query or update opens its own
 * wrapper and disposes it in a finally block.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.DirectoryServices;
using Samples;

namespace WebIPSetting
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label
			label1;
		private System.Windows.Forms.GroupBox
			groupBox1;
		private System.Windows.Forms.Button
			button2;
		private System.Windows.Forms.Button
			button1;
		private System.Windows.Forms.Button
			button3;
		private System.Windows.Forms.TextBox
			urlBox;
		private System.Windows.Forms.RadioButton
			denyAll;
		private System.Windows.Forms.RadioButton
			grantAll;
		private System.Windows.Forms.StatusBar
			statusBar;
		private System.Windows.Forms.Label
			ipLabel;
		private System.Windows.Forms.TextBox
			ipBox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			InitializeComponent();
		}

		// Windows Forms initialization code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container ();
			this.denyAll = new System.Windows.Forms.RadioButton ();
			this.ipBox = new System.Windows.Forms.TextBox ();
			this.ipLabel = new System.Windows.Forms.Label ();
			this.button1 = new System.Windows.Forms.Button ();
			this.urlBox = new System.Windows.Forms.TextBox ();
			this.grantAll = new System.Windows.Forms.RadioButton ();
			this.statusBar = new System.Windows.Forms.StatusBar ();
			this.groupBox1 = new System.Windows.Forms.GroupBox ();
			this.label1 = new System.Windows.Forms.Label ();
			this.button2 = new System.Windows.Forms.Button ();
			this.button3 = new System.Windows.Forms.Button ();
			this.denyAll.Location = new System.Drawing.Point (16, 48);
			this.denyAll.Size = new System.Drawing.Size (100, 23);
			this.denyAll.TabIndex = 1;
			this.denyAll.Text = "Deny All";
			this.denyAll.CheckedChanged += new System.EventHandler (this.denyAll_CheckedChanged);
			this.ipBox.AcceptsReturn = true;
			this.ipBox.Font = new System.Drawing.Font ("Lucida Console", 7F);
			this.ipBox.Location = new System.Drawing.Point (96, 40);
			this.ipBox.Multiline = true;
			this.ipBox.Size = new System.Drawing.Size (168, 120);
			this.ipBox.TabIndex = 3;
			this.ipLabel.Location = new System.Drawing.Point (128, 24);
			this.ipLabel.Size = new System.Drawing.Size (128, 23);
			this.ipLabel.TabIndex = 2;
			this.ipLabel.Text = "Granted IP Adresses";
			this.button1.Location = new System.Drawing.Point (208, 240);
			this.button1.Size = new System.Drawing.Size (75, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = "Close";
			this.button1.Click += new System.EventHandler (this.button1_Click);
			this.urlBox.Location = new System.Drawing.Point (8, 24);
			this.urlBox.Size = new System.Drawing.Size (272, 20);
			this.urlBox.TabIndex = 1;
			this.urlBox.Text = "http://localhost/";
			this.urlBox.TextChanged += new System.EventHandler (this.urlBox_TextChanged);
			this.grantAll.Location = new System.Drawing.Point (16, 24);
			this.grantAll.Size = new System.Drawing.Size (100, 23);
			this.grantAll.TabIndex = 0;
			this.grantAll.Text = "Grant All";
			this.grantAll.CheckedChanged += new System.EventHandler (this.grantAll_CheckedChanged);
			this.statusBar.BackColor = System.Drawing.SystemColors.Control;
			this.statusBar.Location = new System.Drawing.Point (0, 273);
			this.statusBar.ShowPanels = false;
			this.statusBar.Size = new System.Drawing.Size (294, 20);
			this.statusBar.TabIndex = 6;
			this.statusBar.Text = "IIS://localhost/w3svc/1/root";
			this.groupBox1.Controls.AddRange (new System.Windows.Forms.Control[] {this.ipBox, this.ipLabel, this.denyAll, this.grantAll});
			this.groupBox1.Location = new System.Drawing.Point (8, 56);
			this.groupBox1.Size = new System.Drawing.Size (272, 168);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Access Settings";
			this.label1.Location = new System.Drawing.Point (8, 8);
			this.label1.Size = new System.Drawing.Size (32, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "URL";
			this.button2.Location = new System.Drawing.Point (128, 240);
			this.button2.Size = new System.Drawing.Size (75, 23);
			this.button2.TabIndex = 4;
			this.button2.Text = "Update";
			this.button2.Click += new System.EventHandler (this.button2_Click);
			this.button3.Location = new System.Drawing.Point (48, 240);
			this.button3.Size = new System.Drawing.Size (75, 23);
			this.button3.TabIndex = 5;
			this.button3.Text = "Query";
			this.button3.Click += new System.EventHandler (this.button3_Click);
			this.AcceptButton = this.button3;
			this.AutoScaleBaseSize = new System.Drawing.Size (5, 13);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.ClientSize = new System.Drawing.Size (294, 293);
			this.Controls.AddRange (new System.Windows.Forms.Control[] {this.statusBar, this.button3, this.button2, this.button1, this.groupBox1, this.urlBox, this.label1});
			this.Text = "Set IP Security";
			this.Load += new System.EventHandler (this.Form1_Load);
		}

		// The main entry point for the application.
		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(new Form1());
		}

		bool IISExists ( )
		{
			return DirectoryEntry.Exists ( "IIS://localhost/w3svc/1/root" );
		}

		void UpdateStatusBar ( )
		{
			try
			{
				string path = urlBox.Text;
				path = path.ToLower();
				string s = path.Replace("http://","IIS://");
				s = s.TrimEnd('/');
				int nextSlash = s.IndexOf("/",6);
				if ( nextSlash == -1 )
					nextSlash = s.Length;
				s = s.Insert(nextSlash,"/w3svc/1/root");
				statusBar.Text = s;
			}
			catch
			{
				statusBar.Text = "Invalid URL";
			}

		}
		void UpdateForm ( string adPath )
		{
			IIsIPSecurity ipSec = null;
			try
			{

				ArrayList ips;
				ipSec = GetSecurityObject(adPath);
				// Granting by default means only the deny list matters, so that list is shown.
				if (ipSec.GrantByDefault)
				{
					grantAll.Checked = true;
					ips = ipSec.IPDeny;
				}
				else
				{
					denyAll.Checked = true;
					ips = ipSec.IPGrant;
				}

				ipBox.Text = "";
				string [] s = new string[ips.Count];
				for (int i=0; i < ips.Count; i++ )
					s[i] = ips[i].ToString( );
				ipBox.Lines = s;
			}
			catch
			{
				MessageBox.Show ( "Could not get Active Directory object for\n" + adPath +
 					   "\nPlease confirm it is a valid URL on the local web server" );	
			}
			finally
			{
				if ( ipSec != null )
					ipSec.Dispose ( );
			}
		}


		bool VerifyPath ( string Path )
		{
			if (Path.ToLower().IndexOf("iis://") != -1)
				return true;
			else
			{
 				MessageBox.Show("The URL specified is invalid.\nPlease verify the URL and try again.\nValid URLs are of the form:\nhttp://localhost/QuickStart"); 
				return false;
			}
		}
		/// <summary>
		/// On success the wrapper owns the entry and frees it in its Dispose.
		/// </summary>
		IIsIPSecurity GetSecurityObject ( string Path )
		{
			DirectoryEntry root = new DirectoryEntry ( Path );

			try
			{
				return new IIsIPSecurity(root);
			}
			catch
			{
				// A refused entry is released here; an accepted one is released by the wrapper.
				root.Dispose ( );
				throw;
			}
		}
		private void button1_Click(object sender, System.EventArgs e)
		{
			Close ( );
		}

		private void grantAll_CheckedChanged(object sender, EventArgs e)
		{
			// Clearing the box on a mode switch keeps a list typed for one mode from being saved
			// as the other list.
			if ( grantAll.Checked )
				ipLabel.Text = "Denied IP Addresses";
			ipBox.Text = "";
		}

		private void denyAll_CheckedChanged(object sender, EventArgs e)
		{
			if ( denyAll.Checked ) 
				ipLabel.Text = "Granted IP Addresses";
			ipBox.Text = "";
		}

		private void urlBox_TextChanged(object sender, EventArgs e)
		{
			UpdateStatusBar();
		}

		private void Form1_Load(object sender, EventArgs e)
		{
			UpdateStatusBar();
			// Loads the default site root only after confirming it exists.
			if ( IISExists() )
				UpdateForm(statusBar.Text);
			else
				MessageBox.Show ( "Could not detect local IIS server.\nPlease verify that the IIS web service is running." );
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			string path = statusBar.Text;
			// The path is read before the status bar is overwritten; UpdateStatusBar restores it
			// afterwards.
			statusBar.Text = "Retrieving virtual directory IP setting...";
			if (VerifyPath(path))
				UpdateForm(path);
			UpdateStatusBar();
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			string path = statusBar.Text;
			statusBar.Text = "Updating virtual directory IP setting...";
			if (VerifyPath(path))
			{
				IIsIPSecurity ipSec = null;
				try
				{
					try
					{
						ipSec = GetSecurityObject(path);
					}
					catch
					{
						MessageBox.Show ( "Could not get Active Directory object for\n" + path +
							"\nPlease confirm it is a valid URL on the local web server" );	
						return;
					}

					ipSec.GrantByDefault = grantAll.Checked;

					ArrayList ips = new ArrayList( ipBox.Lines );
					// With an empty box neither list is written, so the stored list stays and only
					// GrantByDefault changes.
					if ( ips.Count != 0 )
					{
						for (int i = 0; i < ips.Count; i++)
						{
							ips[i] = ips[i].ToString().Trim();
							ips[i] = ips[i].ToString().Replace(" ","");
						}
						
						//remove nulls and check for overlap
						for (int i = 0; i < ips.Count; i++)
						{
							//check for overlap
							for (int j = 0; j < ips.Count; j++)
								if (ips[i].Equals(ips[j]) && i != j)
									ips[j] = "";

							//remove nulls
							if (ips[i].ToString()=="")
							{
								// Every copy of an entry is blanked except the one at i, and
								// blanks are removed with i-- to revisit the shifted slot.
								// Example: ["a","a",""] gives ["a","",""], then ["a",""], then
								// ["a"].
								ips.RemoveAt(i);
								i--;
							}
						}

						if ( grantAll.Checked )
							ipSec.IPDeny = ips;
						else
							ipSec.IPGrant = ips;
					}

					// Commits GrantByDefault and the list together; any failure above or here
					// reaches the catch below.
					ipSec.SetInfo ( );   
					MessageBox.Show ( "Updated virtual directory " + path );
				}
				catch
				{
					MessageBox.Show ("The IP list is not valid.\nIPs must be listed in the form <IP>,<Mask>" +
						"\ne.g. 127.0.0.1,255.255.255.255\n\nDuplicate IP addresses are also invalid.\n" +
						"Verify the subnet masks for IP overlap.");
				}
				finally
				{
					if ( ipSec != null )
						ipSec.Dispose ( );
				}

				// Reloads from the server so the form shows what was actually stored, even after a
				// failed commit.
				UpdateForm(path);
			}
			UpdateStatusBar();
		}
	}
}
