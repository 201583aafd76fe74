using System;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.IO;

namespace PortablePersonality.Service
{
    /// <summary>
    /// Mode to represent the appearance of the service icon to the user
    /// </summary>
    internal enum MODE : int
    {
        /// <summary>
        /// DEFAULT marks a slot showing the placeholder; the rotator tests it to decide where to
        /// place services and whether it can rotate.
        /// </summary>
        DEFAULT = 0,
        ACTIVE = 1
    }

    /// <summary>
    /// Represents a service icon for a service that has to be rendered
    /// on the PP GUI.
    /// </summary>
    internal class ServiceIcon
    {
        /// <summary>
        /// Static counter shared by all icons; each constructor takes two values so control names
        /// differ.
        /// </summary>
        protected static int m_count = 0;
        protected String m_iconLabel;
        protected PictureBox m_picBox;
        protected Label m_label;
        protected MODE m_mode;

        /// <summary>
        /// The default constructor of the class. 
        /// </summary>
        public ServiceIcon()
        {
            this.m_iconLabel = "";

            this.m_picBox = new PictureBox();
            this.m_picBox.Name = "pictureBoxServiceIcon" + m_count++;
            this.m_picBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.m_picBox.Visible = true;
            Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
            // The icon loads an embedded image by resource name; if the resource is missing the
            // stream is null and creating the Bitmap fails.
            Stream stream = assem.GetManifestResourceStream("PortablePersonality.Resources.DefaultServiceIcon.png");
            Bitmap bitmap = new Bitmap(stream);
            this.m_picBox.Image = bitmap;

            this.m_label = new Label();
            this.m_label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.m_label.ForeColor = System.Drawing.SystemColors.Info;
            this.m_label.Name = "label"+ m_count++;
            this.m_label.Text = "";


            this.m_mode = MODE.DEFAULT;
        }

        public ServiceIcon(String label)
        {
            // This constructor stores the label, which also becomes the shown text.
            this.m_iconLabel = label;

            this.m_picBox = new PictureBox();
            this.m_picBox.Name = "pictureBoxServiceIcon" + m_count++;
            this.m_picBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.m_picBox.Visible = true;
            Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
            Stream stream = assem.GetManifestResourceStream("PortablePersonality.Resources.DefaultServiceIcon.png");
            Bitmap bitmap = new Bitmap(stream);
            this.m_picBox.Image = bitmap;

            this.m_label = new Label();
            this.m_label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.m_label.ForeColor = System.Drawing.SystemColors.Info;
            this.m_label.Name = "label" + m_count++;
            this.m_label.Text = label;


            this.m_mode = MODE.DEFAULT;
        }
        /// <summary>
        /// The first constructor of the class. There we explicitly specify the icon.
        /// </summary>
        /// <param name="icon">The stream</param>
        public ServiceIcon(String label, Stream icon)
        {
            this.m_iconLabel = label;
            
            this.m_picBox = new PictureBox();
            this.m_picBox.Name = "pictureBoxServiceIcon" + m_count++;
            this.m_picBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.m_picBox.Visible = true;
            Bitmap bitmap = new Bitmap(icon);
            this.m_picBox.Image = bitmap;

            this.m_label = new Label();
            this.m_label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.m_label.ForeColor = System.Drawing.SystemColors.Info;
            this.m_label.Name = "label" + m_count++;
            this.m_label.Text = label;


            this.m_mode = MODE.ACTIVE;
        }

        #region PROPERTIES
        /// <summary>
        /// Obtains the reference to the picture box control representing the service icon
        /// </summary>
        public PictureBox PictureBoxControl { get { return this.m_picBox; } }

        /// <summary>
        /// Gets the reference to the label control representing the text of the service icon
        /// </summary>
        public Label LabelControl { get { return this.m_label; } }

        /// <summary>
        /// Gets or sets the label of the service icon
        /// </summary>
        public String IconLabel
        { 
            get { return this.m_iconLabel; }
            set 
            { 
                this.m_iconLabel = value;
                // Keeps the stored label and the shown text in step; writing LabelControl.Text
                // directly updates only the display.
                this.m_label.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the active state of the service icon
        /// If set to active, the icon will be visible in the GUI, otherwise it wont
        /// </summary>
        public MODE MODE { get { return this.m_mode; }set{ this.m_mode = value; } }
        #endregion
    }
}
