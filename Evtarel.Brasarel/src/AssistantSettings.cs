using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evtarel.Brasarel
{
    /// <summary>
    /// The settings of a driving assistant.
    /// </summary>
    public class AssistantSettings
    {
        /// <summary>
        /// Name of an assistant.
        /// </summary>
        private string name = string.Empty;

        /// <summary>
        /// Whether the auto placement is enabled.
        /// </summary>
        private bool autoLocation = true;

        /// <summary>
        /// Anchored position of the assistant.
        /// </summary>
        private AnchorStyles anchor = AnchorStyles.Top | AnchorStyles.Left;

        /// <summary>
        /// Location of the assistant.
        /// </summary>
        private Point location = Point.Empty;

        /// <summary>
        /// Whether the assistant is visible.
        /// </summary>
        private bool visible = true;

        /// <summary>
        /// Scale of the assistant.
        /// </summary>
        private int scale = 18;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantSettings"/> class.
        /// </summary>
        public AssistantSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantSettings"/> class
        /// that has specified name.
        /// </summary>
        /// <param name="name">Name of the assistant.</param>
        public AssistantSettings(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets or sets the name of the assistant.
        /// </summary>
        public string Name
        {
            // Name is the key for AssistantSettingsList lookups and for the fixed order in
            // Preferences.LoadFromXml, so renaming an entry takes it out of that order.
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Occurs when the auto location setting value is changed.
        /// </summary>
        public event EventHandler AutoLocationChanged;

        /// <summary>
        /// Gets or sets whether the auto placement is enabled.
        /// </summary>
        public bool AutoLocation
        {
            get
            {
                return this.autoLocation;
            }
            set
            {
                // The event fires only on a real change, after the field is updated, so handlers
                // read the new value and assigning the same value stays silent.
                if (value != this.autoLocation)
                {
                    this.autoLocation = value;

                    if (this.AutoLocationChanged != null)
                    {
                        this.AutoLocationChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the visible setting value is changed.
        /// </summary>
        public event EventHandler VisibleChanged;

        /// <summary>
        /// Gets or sets whether the assistant is visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                // Same rule as AutoLocation: no event when the value is unchanged.
                if (value != this.visible)
                {
                    this.visible = value;

                    if (this.VisibleChanged != null)
                    {
                        this.VisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the anchor of the assistant.
        /// </summary>
        public AnchorStyles Anchor
        {
            get
            {
                return this.anchor;
            }
            set
            {
                // Anchor and Location raise no event, so changing them alone notifies no one.
                this.anchor = value;
            }
        }

        /// <summary>
        /// Gets or sets the location of the assistant.
        /// </summary>
        public Point Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }

        /// <summary>
        /// Occurs when the Scale setting value is changed.
        /// </summary>
        public event EventHandler ScaleChanged;

        /// <summary>
        /// Gets or sets the Scale of the assistant.
        /// </summary>
        public int Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                // Handlers run synchronously inside this setter, and ScaleChanged is raised only
                // when the value differs from the current one.
                if (value != this.scale)
                {
                    this.scale = value;

                    if (this.ScaleChanged != null)
                    {
                        this.ScaleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
