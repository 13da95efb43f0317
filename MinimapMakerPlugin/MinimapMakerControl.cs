/*
 * A user control that lists the map files found in the folder given by the host program and turns
 * the selected map into a preview image. On load it scans for files matching nm?.map. It stores
 * each map number in mapList and a display name in the list box, in the same order, so a list box
 * index picks out the map number. Clicking Go either asks for a file name and saves the preview
 * there in the chosen format, or scales it to 1024 by 512 and writes a .bmp into the folder's art
 * directory. Status text goes to the host's status bar.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Lanvavia.MapPreviewMaker.Runtime;
using System.Collections.Generic;


namespace MinimapMakerPlugin
{
	/// <summary>
	/// Summary description for MinimapMakerControl.
	/// </summary>
	public class MinimapMakerControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListBox listBoxMaps;
		private System.Windows.Forms.GroupBox groupBoxQuality;
		private System.Windows.Forms.RadioButton radioButtonLowQuality;
		private System.Windows.Forms.RadioButton radioButtonHighQuality;
		private System.Windows.Forms.GroupBox groupBoxImageType;
		private System.Windows.Forms.RadioButton radioButtonImage;
		private System.Windows.Forms.RadioButton radioButtonMinimap;
		private System.Windows.Forms.Button buttonGo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.StatusBar statusBar;

		/// <summary>
		/// Folder supplied by the host, used both to scan for maps and as the prefix of every path
		/// built later.
		/// </summary>
		private string sLanvaviaFolder;

		/// <summary>
		/// Map numbers in list box order, so entry i here belongs to list box item i.
		/// </summary>
		private List<int> mapList = new List<int>();

		public MinimapMakerControl(plugin.pluginType.MainProgramInfoType MainProgramInfo)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Replaces the designer-declared status bar with the host's, so status text appears in
			// the host window.
			this.statusBar = MainProgramInfo.statusBar;
			this.sLanvaviaFolder = MainProgramInfo.sLanvaviaFolder;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
        if (components != null) 
				  components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.listBoxMaps = new System.Windows.Forms.ListBox();
      this.groupBoxQuality = new System.Windows.Forms.GroupBox();
      this.radioButtonHighQuality = new System.Windows.Forms.RadioButton();
      this.radioButtonLowQuality = new System.Windows.Forms.RadioButton();
      this.groupBoxImageType = new System.Windows.Forms.GroupBox();
      this.radioButtonMinimap = new System.Windows.Forms.RadioButton();
      this.radioButtonImage = new System.Windows.Forms.RadioButton();
      this.buttonGo = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.groupBoxQuality.SuspendLayout();
      this.groupBoxImageType.SuspendLayout();
      this.SuspendLayout();
      // 
      // listBoxMaps
      // 
      this.listBoxMaps.FormattingEnabled = true;
      this.listBoxMaps.Location = new System.Drawing.Point(3, 20);
      this.listBoxMaps.Name = "listBoxMaps";
      this.listBoxMaps.Size = new System.Drawing.Size(185, 134);
      this.listBoxMaps.TabIndex = 0;
      // 
      // groupBoxQuality
      // 
      this.groupBoxQuality.AutoSize = true;
      this.groupBoxQuality.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.groupBoxQuality.Controls.Add(this.radioButtonLowQuality);
      this.groupBoxQuality.Controls.Add(this.radioButtonHighQuality);
      this.groupBoxQuality.Location = new System.Drawing.Point(3, 157);
      this.groupBoxQuality.Name = "groupBoxQuality";
      this.groupBoxQuality.Size = new System.Drawing.Size(94, 78);
      this.groupBoxQuality.TabIndex = 1;
      this.groupBoxQuality.TabStop = false;
      this.groupBoxQuality.Text = "Image Quality";
      // 
      // radioButtonHighQuality
      // 
      this.radioButtonHighQuality.AutoSize = true;
      this.radioButtonHighQuality.Checked = true;
      this.radioButtonHighQuality.Location = new System.Drawing.Point(6, 19);
      this.radioButtonHighQuality.Name = "radioButtonHighQuality";
      this.radioButtonHighQuality.Size = new System.Drawing.Size(82, 17);
      this.radioButtonHighQuality.TabIndex = 0;
      this.radioButtonHighQuality.TabStop = true;
      this.radioButtonHighQuality.Text = "High Quality";
      this.radioButtonHighQuality.UseVisualStyleBackColor = true;
      // 
      // radioButtonLowQuality
      // 
      this.radioButtonLowQuality.AutoSize = true;
      this.radioButtonLowQuality.Location = new System.Drawing.Point(3, 42);
      this.radioButtonLowQuality.Name = "radioButtonLowQuality";
      this.radioButtonLowQuality.Size = new System.Drawing.Size(80, 17);
      this.radioButtonLowQuality.TabIndex = 1;
      this.radioButtonLowQuality.Text = "Low Quality";
      this.radioButtonLowQuality.UseVisualStyleBackColor = true;
      // 
      // groupBoxImageType
      // 
      this.groupBoxImageType.AutoSize = true;
      this.groupBoxImageType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.groupBoxImageType.Controls.Add(this.radioButtonImage);
      this.groupBoxImageType.Controls.Add(this.radioButtonMinimap);
      this.groupBoxImageType.Location = new System.Drawing.Point(103, 159);
      this.groupBoxImageType.Name = "groupBoxImageType";
      this.groupBoxImageType.Size = new System.Drawing.Size(85, 76);
      this.groupBoxImageType.TabIndex = 2;
      this.groupBoxImageType.TabStop = false;
      this.groupBoxImageType.Text = "Image Type";
      // 
      // radioButtonMinimap
      // 
      this.radioButtonMinimap.AutoSize = true;
      this.radioButtonMinimap.Checked = true;
      this.radioButtonMinimap.Location = new System.Drawing.Point(6, 19);
      this.radioButtonMinimap.Name = "radioButtonMinimap";
      this.radioButtonMinimap.Size = new System.Drawing.Size(64, 17);
      this.radioButtonMinimap.TabIndex = 0;
      this.radioButtonMinimap.TabStop = true;
      this.radioButtonMinimap.Text = "Minimap";
      this.radioButtonMinimap.UseVisualStyleBackColor = true;
      // 
      // radioButtonImage
      // 
      this.radioButtonImage.AutoSize = true;
      this.radioButtonImage.Location = new System.Drawing.Point(6, 40);
      this.radioButtonImage.Name = "radioButtonImage";
      this.radioButtonImage.Size = new System.Drawing.Size(73, 17);
      this.radioButtonImage.TabIndex = 1;
      this.radioButtonImage.Text = "Image File";
      this.radioButtonImage.UseVisualStyleBackColor = true;
      // 
      // buttonGo
      // 
      this.buttonGo.Location = new System.Drawing.Point(49, 241);
      this.buttonGo.Name = "buttonGo";
      this.buttonGo.Size = new System.Drawing.Size(94, 31);
      this.buttonGo.TabIndex = 3;
      this.buttonGo.Text = "Go";
      this.buttonGo.UseVisualStyleBackColor = true;
      this.buttonGo.Click += new System.EventHandler(this.buttonGo_Click);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(3, 1);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(64, 13);
      this.label1.TabIndex = 4;
      this.label1.Text = "Select Map:";
      // 
      // MinimapMakerControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.Controls.Add(this.label1);
      this.Controls.Add(this.buttonGo);
      this.Controls.Add(this.groupBoxImageType);
      this.Controls.Add(this.groupBoxQuality);
      this.Controls.Add(this.listBoxMaps);
      this.Name = "MinimapMakerControl";
      this.Size = new System.Drawing.Size(192, 279);
      this.Load += new System.EventHandler(this.MinimapMakerControl_Load);
      this.groupBoxQuality.ResumeLayout(false);
      this.groupBoxQuality.PerformLayout();
      this.groupBoxImageType.ResumeLayout(false);
      this.groupBoxImageType.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

		}
		#endregion

		private void MinimapMakerControl_Load(object sender, System.EventArgs e)
		{
			// The "?" wildcard matches one character, so only names like nm5.map in the top folder
			// are found.
			string[] fileList = Directory.GetFiles(this.sLanvaviaFolder, @"nm?.map", SearchOption.TopDirectoryOnly);

			foreach (string filePath in fileList)
			{
				// The third character of the name is the map number, e.g. "nm5.map" gives 5; a
				// non-digit there makes Convert.ToInt32 throw.
				int nMapNum = Convert.ToInt32(Path.GetFileName(filePath).Substring(2, 1));
				this.mapList.Add(nMapNum);
				this.listBoxMaps.Items.Add(FriendlyMapName(nMapNum));
			}
		}

		/// <summary>
		/// Numbers without a case below get just "Map n", e.g. 3 gives "Map 3".
		/// </summary>
		private string FriendlyMapName(int nMapNum)
		{
			string sMapNum = "Map " + nMapNum;

			switch (nMapNum)
			{
				case 0:
					sMapNum += " - GM Sandbox";
					break;

				case 4:
					sMapNum += " - Dungeons";
					break;

				case 5:
					sMapNum += " - Midgard Map";
					break;

				case 6:
					sMapNum += " - Desert Map";
					break;

				case 7:
					sMapNum += " - Valour Map";
					break;
			}

			return sMapNum;
		}

		private void buttonGo_Click(object sender, System.EventArgs e)
		{
			// With nothing selected there is no map number to use, so the click does nothing.
			if (this.listBoxMaps.SelectedIndex < 0)
			{
				return;
			}

			string newFileName = "";
			ImageFormat saveType = ImageFormat.Jpeg;

			if (this.radioButtonImage.Checked)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();

				saveFileDialog.Filter = "JPG|*.JPG|PNG|*.PNG|BMP|*.BMP|GIF|*.GIF";
				saveFileDialog.AddExtension = true;

				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					// FilterIndex is 1-based; index 1 (JPG) matches no case and keeps the Jpeg
					// default set above.
					switch (saveFileDialog.FilterIndex)
					{
						case 2:
							saveType = ImageFormat.Png;
							break;
							
						case 3:
							saveType = ImageFormat.Bmp;
							break;

						case 4:
							saveType = ImageFormat.Gif;
							break;
					}

					newFileName = saveFileDialog.FileName;
				}
				else
				{
					// Cancelling the dialog returns before the status bar or Enabled is touched.
					return;
				}
			} //end if saving an image

			this.statusBar.Text = "Working...";
			// Disabling the control and calling Update repaints the status text and blocks further
			// clicks while the work runs on the UI thread.
			this.Enabled = false;
			this.Update();

			try
			{
				PreviewTool previewTool = new PreviewTool();
			
				PreviewType previewType = PreviewType.Web;

				// High quality maps to PreviewType.Web and low quality to PreviewType.Game.
				if (this.radioButtonHighQuality.Checked)
				{
					previewType = PreviewType.Web;
				}
				else
				{
					previewType = PreviewType.Game;
				}

				// Valid because mapList and the list box were filled in the same order in the Load
				// handler.
				int nMapNum = this.mapList[this.listBoxMaps.SelectedIndex];
				// Plain concatenation adds no separator, so sLanvaviaFolder must already end with a path
				// separator for this to name the same file the list was built from.
				string mapFile = this.sLanvaviaFolder + "nm";
				mapFile += nMapNum;
				mapFile += ".map";
				previewTool.GameDirectory = this.sLanvaviaFolder;
				Bitmap originalPreview = previewTool.GetPreview(mapFile, previewType);

				if (this.radioButtonImage.Checked)
				{
					if (newFileName != "")
					{
						originalPreview.Save(newFileName, saveType);
					}
				}
				else
				{
					// Minimap mode stretches the preview to a fixed 1024 by 512, 24-bit image,
					// whatever its own size or aspect.
					Bitmap bmp = new Bitmap(1024, 512, PixelFormat.Format24bppRgb);
					System.Drawing.Graphics objGraphics = System.Drawing.Graphics.FromImage(bmp);
					objGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

					Rectangle destRect = new Rectangle(0, 0, 1024, 512);
					objGraphics.DrawImage(originalPreview, destRect, 0, 0, originalPreview.Width, originalPreview.Height, GraphicsUnit.Pixel);
					objGraphics.Dispose();

					string mapImage = this.sLanvaviaFolder + @"\artdir\0\4"  + nMapNum + ".bmp";
					string mapThumb = this.sLanvaviaFolder + @"\artdir\0\4" + nMapNum + ".pc1";

					// File.Create overwrites any existing bitmap of the same name.
					using (FileStream mapStream = File.Create(mapImage))
					{
						bmp.Save(mapStream, System.Drawing.Imaging.ImageFormat.Bmp);
					}
					bmp.Dispose();
					if (File.Exists(mapThumb)) //delete the old thumbnail if it exists
					{
						File.Delete(mapThumb);
					}
				}
				originalPreview.Dispose();

				this.statusBar.Text = "Done";
			}
			catch
			{
				// On failure the status is cleared and the exception rethrown; the finally block
				// re-enables the control in both cases.
				this.statusBar.Text = "";
				throw;
			}
			finally
			{
				this.Enabled = true;
			}
		}
	}
}
