/*
 * Supplies the plugin's icons to the host: an image list loaded from embedded resources, plus the
 * Icons enum whose values callers cast to int to look up an image. The enum has fifteen members
 * and InitializeComponent names fifteen slots, 0 to 14, in the same order. Adding an icon
 * therefore means adding both an image and an enum member at the matching position.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quest.Toad.Plugin;

namespace Quest.Compare.Server.MSSQL.Wrapper
{
	public class ServerImages : UserControl, IAssemblyExtension 
	{
		private System.Windows.Forms.ImageList m_images;
		/// <summary>
		/// The position of each member has to match its image slot, so a member must not be
		/// inserted or reordered without moving its image too.
		/// </summary>
		public enum Icons
		{
			Unknown,
			ServerFirst,
			ServerSecond,
			ServerFirstError,
			ServerSecondError,
			ServerCompare,
			NewCompare,
			CreateSnapshot,
			RefreshData,
			FilterEquals,
			FilteNonEquals,
			FilterMissed,
			FilterAdded,
			SyncHistory,
			Synchronize
		};
		
		private System.ComponentModel.IContainer components;

		public ServerImages()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerImages));
            this.m_images = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // m_images
            // 
            this.m_images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_images.ImageStream")));
            this.m_images.TransparentColor = System.Drawing.Color.Teal;
            this.m_images.Images.SetKeyName(0, "");
            this.m_images.Images.SetKeyName(1, "");
            this.m_images.Images.SetKeyName(2, "");
            this.m_images.Images.SetKeyName(3, "");
            this.m_images.Images.SetKeyName(4, "");
            this.m_images.Images.SetKeyName(5, "serverapp.gif");
            this.m_images.Images.SetKeyName(6, "newcompare.bmp");
            this.m_images.Images.SetKeyName(7, "serversnapshot.bmp");
            this.m_images.Images.SetKeyName(8, "refresh.bmp");
            this.m_images.Images.SetKeyName(9, "equal.bmp");
            this.m_images.Images.SetKeyName(10, "diff.bmp");
            this.m_images.Images.SetKeyName(11, "miss.bmp");
            this.m_images.Images.SetKeyName(12, "add.bmp");
            this.m_images.Images.SetKeyName(13, "history.bmp");
            this.m_images.Images.SetKeyName(14, "synchronize.bmp");
            // 
            // ServerImages
            // 
            this.Name = "ServerImages";
            this.ResumeLayout(false);

		}

        #region IAssemblyExtension Members

        public object GetIconsType()
        {
            // Returns the enum type itself rather than one of its values.
            return typeof(Icons);
        }

        public ImageList GetImageList()
        {
            return m_images;
        }

        #endregion
	}
}
