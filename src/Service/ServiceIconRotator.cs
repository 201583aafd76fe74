/*
 * Drives a three-slot carousel of service icons on the GUI. The left, centre and right slots are
 * fixed ServiceIcon controls, and only their images and texts change to show different services.
 * AddServiceProvider stores each service in a dictionary keyed by carousel position, filling the
 * visible slots first while the carousel is unrotated. RotateLeft and RotateRight shift content
 * one slot and pull the next service from the dictionary, keeping slot i on the service under key
 * m_actualPos + i. After each change the main form's text boxes show the centre service, and
 * AddToControl must run before any of this is visible.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace PortablePersonality.Service
{
    /// <summary>
    /// Rotator for all service icons in the user interface
    /// </summary>
    internal class ServiceIconRotator
    {
        /// <summary>
        /// These counters are static, so every ServiceIconRotator shares them, and a new instance
        /// starts from whatever values an earlier one left. m_currentIconActive counts the slots
        /// filled while unrotated and is never decremented in this class.
        /// </summary>
        protected static int m_currentIconActive = 0;
        /// <summary>
        /// Counts the services stored beyond the three visible slots. The next such service gets
        /// key 3 + m_count.
        /// </summary>
        protected static int m_count = 0;
        /// <summary>
        /// Rotation offset: each left rotation adds 1 and each right rotation subtracts 1. For
        /// example, after one left rotation from the start, the centre shows key 2.
        /// </summary>
        protected static int m_actualPos = 0;
        /// <summary>
        /// Maps carousel position to service: keys 0 to 2 for the slots filled while the carousel is
        /// unrotated, then 3, 4, ... for services stored for rotation.
        /// </summary>
        protected Dictionary<int, ProvidedService> m_dictServiceProvider;
        /// <summary>
        /// Supplies the placeholder image and "N/A" text put into an end slot when no service lies
        /// beyond it.
        /// </summary>
        protected ServiceIcon m_defaultIcon;
        /// <summary>
        /// Index 0 is left, 1 is centre and 2 is right. The same three objects stay on the panel
        /// for the rotator's whole life.
        /// </summary>
        protected ServiceIcon[] m_arrVisibleServiceIcons;
        /// <summary>
        /// Used for the text boxes filled in UpdateServiceInfo and the mouse handlers attached in
        /// AddToControl.
        /// </summary>
        protected PpService m_mainForm;

        public ServiceIconRotator(PpService mainForm)
        {
            // Built with the single-label constructor, so its image is the embedded default icon.
            this.m_defaultIcon = new ServiceIcon("N/A");

            this.m_mainForm = mainForm;
            this.m_dictServiceProvider = new Dictionary<int, ProvidedService>();
            this.m_arrVisibleServiceIcons = new ServiceIcon[3];

            // Each slot starts in DEFAULT mode, which AddServiceProvider treats as empty and the
            // rotations treat as nothing to rotate onto.
            this.m_arrVisibleServiceIcons[0] = new ServiceIcon("N/A");
            this.m_arrVisibleServiceIcons[1] = new ServiceIcon("N/A");
            this.m_arrVisibleServiceIcons[2] = new ServiceIcon("N/A");

            // The side slots are 20x20 at y 52 and the centre is 30x30 at y 50, so the centre icon
            // looks larger and slightly raised. The labels below use 6.5 pt regular for the sides
            // and 8.5 pt bold for the centre.
            this.m_arrVisibleServiceIcons[2].PictureBoxControl.Location = new System.Drawing.Point(178, 52);
            this.m_arrVisibleServiceIcons[2].PictureBoxControl.Size = new System.Drawing.Size(20, 20); 

            this.m_arrVisibleServiceIcons[1].PictureBoxControl.Location = new System.Drawing.Point(104, 50);
            this.m_arrVisibleServiceIcons[1].PictureBoxControl.Size = new System.Drawing.Size(30, 30);

            this.m_arrVisibleServiceIcons[0].PictureBoxControl.Location = new System.Drawing.Point(41, 52); 
            this.m_arrVisibleServiceIcons[0].PictureBoxControl.Size = new System.Drawing.Size(20, 20);

            this.m_arrVisibleServiceIcons[2].LabelControl.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Regular);
            this.m_arrVisibleServiceIcons[2].LabelControl.Location = new System.Drawing.Point(159, 81);
            this.m_arrVisibleServiceIcons[2].LabelControl.Size = new System.Drawing.Size(59, 12);

            this.m_arrVisibleServiceIcons[0].LabelControl.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Regular);
            this.m_arrVisibleServiceIcons[0].LabelControl.Location = new System.Drawing.Point(22, 81);
            this.m_arrVisibleServiceIcons[0].LabelControl.Size = new System.Drawing.Size(59, 12);

            this.m_arrVisibleServiceIcons[1].LabelControl.Font = new System.Drawing.Font("Tahoma", 8.5F, System.Drawing.FontStyle.Bold);
            this.m_arrVisibleServiceIcons[1].LabelControl.Location = new System.Drawing.Point(83, 92);
            this.m_arrVisibleServiceIcons[1].LabelControl.Size = new System.Drawing.Size(74, 15);
        }
        
        /// <summary>
        /// Updates the PP GUI with the information of a provided service
        /// </summary>
        /// <param name="index">The index of the service provider</param>
        private void UpdateServiceInfo(int index)
        {
            // The dictionary indexer throws KeyNotFoundException if no service is stored under the
            // given key. AbsoluteUri also needs a non-null ServiceLink.
            this.m_mainForm.textBoxServiceName.Text = this.m_dictServiceProvider[index].ServiceName;
            this.m_mainForm.textBoxServiceDescription.Text = this.m_dictServiceProvider[index].ServiceDescription;
            this.m_mainForm.textBoxServiceProvider.Text = this.m_dictServiceProvider[index].ServiceProvider;
            this.m_mainForm.textBoxServiceLink.Text = this.m_dictServiceProvider[index].ServiceLink.AbsoluteUri;
        }

        /// <summary>
        /// Adds a Service (Provider) to the list of services
        /// </summary>
        /// <param name="provService"></param>
        public void AddServiceProvider(ProvidedService provService)
        {
            // While the carousel is unrotated, the first three services fill visible slots in the
            // order centre, right, left; the others are only stored for rotation.
            if (m_currentIconActive < 3 && m_actualPos == 0)
            {
                // Each slot is stored under the key equal to its own index, so at position 0 slot
                // i shows key i, as the rotation rule requires.
                if (this.m_arrVisibleServiceIcons[1].MODE == MODE.DEFAULT)
                {
                    // The slot keeps its own icon object and takes the service's image and text.
                    m_currentIconActive++;
                    // Setting ACTIVE marks this slot as filled, so the next added service falls
                    // through to the right slot.
                    this.m_arrVisibleServiceIcons[1].MODE = MODE.ACTIVE;
                    //Change dimensions back since based on snapshot
                    this.m_arrVisibleServiceIcons[1].PictureBoxControl.Location = new System.Drawing.Point(104, 50);
                    this.m_arrVisibleServiceIcons[1].PictureBoxControl.Size = new System.Drawing.Size(30, 30);
                    // The image object is shared with the service's own icon, not copied.
                    this.m_arrVisibleServiceIcons[1].PictureBoxControl.Image = provService.Icon.PictureBoxControl.Image;
                    this.m_arrVisibleServiceIcons[1].LabelControl.Text = provService.Icon.LabelControl.Text;
                    this.m_arrVisibleServiceIcons[1].LabelControl.Font = new System.Drawing.Font("Tahoma", 8.5F, System.Drawing.FontStyle.Bold);
                    this.m_arrVisibleServiceIcons[1].LabelControl.Location = new System.Drawing.Point(83, 92);
                    this.m_arrVisibleServiceIcons[1].LabelControl.Size = new System.Drawing.Size(74, 15);
                    // Dictionary.Add throws ArgumentException if key 1 is already present.
                    this.m_dictServiceProvider.Add(1, provService);
                }
                else if (this.m_arrVisibleServiceIcons[2].MODE == MODE.DEFAULT)
                {
                    // The second service goes to the right slot under key 2. This is what makes
                    // the first left rotation possible.
                    this.m_arrVisibleServiceIcons[2].PictureBoxControl.Image = provService.Icon.PictureBoxControl.Image;
                    this.m_arrVisibleServiceIcons[2].LabelControl.Text = provService.Icon.LabelControl.Text;
                    m_currentIconActive++;
                    this.m_arrVisibleServiceIcons[2].MODE = MODE.ACTIVE;
                    this.m_arrVisibleServiceIcons[2].PictureBoxControl.Location = new System.Drawing.Point(178, 52);
                    this.m_arrVisibleServiceIcons[2].PictureBoxControl.Size = new System.Drawing.Size(20, 20);
                    this.m_arrVisibleServiceIcons[2].LabelControl.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Regular);
                    this.m_arrVisibleServiceIcons[2].LabelControl.Location = new System.Drawing.Point(159, 81);
                    this.m_arrVisibleServiceIcons[2].LabelControl.Size = new System.Drawing.Size(59, 12);
                    this.m_dictServiceProvider.Add(2, provService);
                }
                else if (this.m_arrVisibleServiceIcons[0].MODE == MODE.DEFAULT)
                {
                    // The third service goes to the left slot under key 0. m_currentIconActive
                    // then reaches 3, so every later service takes the else branch.
                    this.m_arrVisibleServiceIcons[0].PictureBoxControl.Image = provService.Icon.PictureBoxControl.Image;
                    this.m_arrVisibleServiceIcons[0].LabelControl.Text = provService.Icon.LabelControl.Text;
                    m_currentIconActive++;
                    this.m_arrVisibleServiceIcons[0].MODE = MODE.ACTIVE;
                    this.m_arrVisibleServiceIcons[0].PictureBoxControl.Location = new System.Drawing.Point(41, 52);
                    this.m_arrVisibleServiceIcons[0].PictureBoxControl.Size = new System.Drawing.Size(20, 20);
                    this.m_arrVisibleServiceIcons[0].LabelControl.Font = new System.Drawing.Font("Tahoma", 6.5F, System.Drawing.FontStyle.Regular);
                    this.m_arrVisibleServiceIcons[0].LabelControl.Location = new System.Drawing.Point(22, 81);
                    this.m_arrVisibleServiceIcons[0].LabelControl.Size = new System.Drawing.Size(59, 12);
                    this.m_dictServiceProvider.Add(0, provService);
                }
            }
            else
            {
                // Example: the first service stored this way gets key 3, the next key 4.
                this.m_dictServiceProvider.Add(3 + m_count++, provService);
            }

            // The details show the service in the centre, as after a rotation.
            this.UpdateServiceInfo(m_actualPos + 1);
        }

        /// <summary>
        /// Adds the graphical elements to the PP GUI
        /// </summary>
        /// <param name="panel">The reference to the panel that holds the elements</param>
        public void AddToControl(Panel panel)
        {
            // Both controls of each slot go onto the panel and are raised above the panel's other
            // content, so the carousel is drawn on top.
            for (int i = 0; i < 3; i++)
            {
                panel.Controls.Add(this.m_arrVisibleServiceIcons[i].PictureBoxControl);
                panel.Controls.Add(this.m_arrVisibleServiceIcons[i].LabelControl);
                this.m_arrVisibleServiceIcons[i].PictureBoxControl.BringToFront(); 
                this.m_arrVisibleServiceIcons[i].LabelControl.BringToFront();
            }
            //EVENT HANDLERS
            this.m_arrVisibleServiceIcons[1].PictureBoxControl.MouseDown += this.m_mainForm.pictureBoxIcon_MouseDown;
            // Only the centre picture box gets the main form's handlers. Each call adds another
            // subscription, so a second call would run every handler twice per event.
            this.m_arrVisibleServiceIcons[1].PictureBoxControl.MouseUp += this.m_mainForm.pictureBoxIcon_MouseUp;
            this.m_arrVisibleServiceIcons[1].PictureBoxControl.Click += this.m_mainForm.pictureBoxIcon_Click;

        }

        /// <summary>
        /// Rotates the service provide icons to the left.
        /// </summary>
        public void RotateLeft()
        {
            // Rotating left is allowed only while the right slot shows a service, so the centre
            // never moves onto a placeholder. Example: at position 0, showing keys 0, 1 and 2, the
            // slots end up on keys 1, 2 and 3 (or "N/A" on the right if key 3 is absent), and the
            // position becomes 1.
            if (this.m_arrVisibleServiceIcons[2].MODE != MODE.DEFAULT)
            {
                this.m_arrVisibleServiceIcons[0].PictureBoxControl.Image = this.m_arrVisibleServiceIcons[1].PictureBoxControl.Image;
                this.m_arrVisibleServiceIcons[0].LabelControl.Text = this.m_arrVisibleServiceIcons[1].LabelControl.Text;
                this.m_arrVisibleServiceIcons[0].MODE = MODE.ACTIVE;
                this.m_arrVisibleServiceIcons[1].PictureBoxControl.Image = this.m_arrVisibleServiceIcons[2].PictureBoxControl.Image;
                this.m_arrVisibleServiceIcons[1].LabelControl.Text = this.m_arrVisibleServiceIcons[2].LabelControl.Text;
                this.m_arrVisibleServiceIcons[1].MODE = MODE.ACTIVE;
                // Before the increment, m_actualPos + 3 equals the new position + 2, which is the
                // key of the new right slot.
                if (this.m_dictServiceProvider.ContainsKey(m_actualPos + 3))
                {
                    this.m_arrVisibleServiceIcons[2].PictureBoxControl.Image = this.m_dictServiceProvider[m_actualPos + 3].Icon.PictureBoxControl.Image;
                    this.m_arrVisibleServiceIcons[2].LabelControl.Text = this.m_dictServiceProvider[m_actualPos + 3].Icon.LabelControl.Text;
                    this.m_arrVisibleServiceIcons[2].MODE = MODE.ACTIVE;
                }
                else
                {
                    // The right slot falls back to "N/A" in DEFAULT mode, which blocks further
                    // left rotations until a right rotation refills it.
                    this.m_arrVisibleServiceIcons[2].PictureBoxControl.Image = this.m_defaultIcon.PictureBoxControl.Image;
                    this.m_arrVisibleServiceIcons[2].LabelControl.Text = this.m_defaultIcon.LabelControl.Text;
                    this.m_arrVisibleServiceIcons[2].MODE = MODE.DEFAULT;
                }
                m_actualPos++;
                // The centre now shows key (new position + 1), and the details follow it.
                this.UpdateServiceInfo(m_actualPos + 1);
            }
        }

        /// <summary>
        /// Rotates the service provide icons to the right.
        /// </summary>
        public void RotateRight()
        {
            // Mirrors RotateLeft: rotating right is allowed only while the left slot shows a
            // service.
            if (this.m_arrVisibleServiceIcons[0].MODE != MODE.DEFAULT)
            {
                this.m_arrVisibleServiceIcons[2].PictureBoxControl.Image = this.m_arrVisibleServiceIcons[1].PictureBoxControl.Image;
                this.m_arrVisibleServiceIcons[2].LabelControl.Text = this.m_arrVisibleServiceIcons[1].LabelControl.Text;
                this.m_arrVisibleServiceIcons[2].MODE = MODE.ACTIVE;
                this.m_arrVisibleServiceIcons[1].PictureBoxControl.Image = this.m_arrVisibleServiceIcons[0].PictureBoxControl.Image;
                this.m_arrVisibleServiceIcons[1].LabelControl.Text = this.m_arrVisibleServiceIcons[0].LabelControl.Text;
                this.m_arrVisibleServiceIcons[1].MODE = MODE.ACTIVE;
                // Before the decrement, m_actualPos - 1 equals the new position, which is the key
                // of the new left slot. Example: at position 1, key 0 is loaded and the position
                // becomes 0. At position 0, key -1 is looked up, and no service is ever stored
                // under it, so the left slot turns "N/A".
                if (this.m_dictServiceProvider.ContainsKey(m_actualPos - 1))
                {
                    this.m_arrVisibleServiceIcons[0].PictureBoxControl.Image = this.m_dictServiceProvider[m_actualPos - 1].Icon.PictureBoxControl.Image;
                    this.m_arrVisibleServiceIcons[0].LabelControl.Text = this.m_dictServiceProvider[m_actualPos - 1].Icon.LabelControl.Text;
                    this.m_arrVisibleServiceIcons[0].MODE = MODE.ACTIVE;
                }
                else
                {
                    this.m_arrVisibleServiceIcons[0].PictureBoxControl.Image = this.m_defaultIcon.PictureBoxControl.Image;
                    this.m_arrVisibleServiceIcons[0].LabelControl.Text = this.m_defaultIcon.LabelControl.Text;
                    this.m_arrVisibleServiceIcons[0].MODE = MODE.DEFAULT;
                }
                m_actualPos--;
                // Keeps the details on the service now in the centre.
                this.UpdateServiceInfo(m_actualPos + 1);
            }
        }

        /// <summary>
        /// Exposes the live slot array, so changes made through it alter the displayed icons
        /// directly.
        /// </summary>
        public ServiceIcon[] IconArr { get { return this.m_arrVisibleServiceIcons; } }
    }
}
