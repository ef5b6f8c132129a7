/*
 * Hosts the main window of the multi-criteria analysis application: it starts the process, runs
 * first-launch checks kept as per-user registry flags, and opens, creates, saves and copies
 * project files. One Project object in m_Project is the state that the menu handlers, the toolbar
 * and the popups share. Its path is in m_CurrentProject, and the m_Dirty flag records unsaved
 * changes; OpenFile and the New handler are the only paths that replace the project. The toolbar
 * is painted by hand, and its button edges, recomputed on each paint, are what the mouse handlers
 * hit-test to open popups or to start drag-drops of combiner factories. Mask choices flow from the
 * mask popup into one combined LayerMask, after which every layer is rebuilt in dependency order.
 * Selecting a layer in the visual pane swaps in an editor for its type in the left panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using PRITAVIO.Data;
using PRITAVIO.Model;
using PRITAVIO.Popups;
using PRITAVIO.Properties;
using PRITAVIO.Dialogs;
using Microsoft.Win32;
using PRITAVIO.Controls;

namespace PRITAVIO
{
	/// <summary>
	/// The main window for the FENDABEX extent and condition tool 
	/// </summary>
	public class VisualModel : System.Windows.Forms.Form
	{
        /// <summary>
        /// Set when the registration dialog is cancelled during construction. Main reads it to skip
        /// Application.Run, and both sample-project prompts are skipped while it is set.
        /// </summary>
        private static bool gAutoClose = false;
		private VisualPane ctlVisualPane;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ImageList ctlToolbarImages;
		private System.Windows.Forms.PictureBox ctlMapToolbar;
		/// <summary>
		/// The editor control currently hosted in infoPanel, or null. CloseEditor removes and
		/// disposes it before any other editor is added.
		/// </summary>
		UserControl m_CurrentEditor = null;
		/// <summary>
		/// Static so that other controls can use the same images; the constructor loads them, so
		/// they stay null until the first window is built.
		/// </summary>
		public static Icon folderIcon, catDocIcon, docIcon, stackIcon;
		private static Icon magnifyIcon = null;
		private static Icon dragIcon = null;
		private static Icon arrowIcon = null;

		/// <summary>
		/// Loaded by the constructor together with the icons above.
		/// </summary>
		public static Bitmap folderPlusBitmap;
		public static Bitmap folderMinusBitmap;
		public static Bitmap checkEmptyBitmap;
		public static Bitmap checkTickBitmap;

		// Toolbar things
		Icon primaryIcon = null;
		Icon classifiedIcon = null;
		Icon overlayIcon = null;
		Icon reclassIcon = null;
		Icon maskIcon = null;
		Icon twoWayIcon = null;
		Icon multiWayIcon = null;
		Icon compositeIcon = null;
		Icon openProjectIcon = null;
		Icon saveProjectIcon = null;
		/// <summary>
		/// Label font for the toolbar buttons, shared by both drawing helpers.
		/// </summary>
		Font dropdownFont = new Font(FontFamily.GenericSansSerif,8.0f);
		/// <summary>
		/// Kept for the form's lifetime because infoPanel_Paint uses it on every paint; the toolbar
		/// painter makes and disposes its own brush of the same colour.
		/// </summary>
		SolidBrush border = new SolidBrush(Color.FromArgb(155,178,209));


		/// <summary>
		/// True only while OpenFile runs. m_Mask_MaskChanged checks it and leaves the layer rebuild
		/// to OpenFile, which rebuilds once after the masks are applied.
		/// </summary>
		bool isLoading = false;

		/// <summary>
		/// The one popup currently shown, if any. Every toolbar click hides it through ClosePopup
		/// before showing another.
		/// </summary>
		Control m_CurrentPopup = null;

		// My toolbar dropdown offsets
		int nPrimaryDropDownOffset = 60;
		/// <summary>
		/// Left edges of the toolbar buttons, in toolbar pixels; each button ends where the next
		/// begins, and the mask button ends at nEndMaskDropDownOffset. ctlMapToolbar_Paint
		/// overwrites all of these on every paint, so the starting values only matter to hit tests
		/// made before the first paint.
		/// </summary>
		int nClassifiedDropDownOffset = 170;
		int nCompositeOffset = 270;
		int nTwoWayOffset = 360;
		int nReclassOffset = 400;
		int nMultiWayOffset = 450;
		int nOverlayDropDownOffset = 540;
		int nMaskDropDownOffset = 600;
		int nEndMaskDropDownOffset = 670;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuFileNew;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuFileOpen;
		private System.Windows.Forms.MenuItem menuFileSave;
		private System.Windows.Forms.MenuItem menuFileExit;
		private OverlayPopup m_Overlay;
		private PrimaryIndicatorPopup m_Primary;
		private MaskPopup m_Mask;
		private ClassifiedPopup m_Classified;
		ToolTip m_Tip;
		/// <summary>
		/// Hit-test code of the button under the pointer, as HitTestToolbar returns it (0 for
		/// none). Tooltips are changed only when this code changes.
		/// </summary>
		int m_CurrentToolTip = 0;
		/// <summary>
		/// Full path of the open project file, or null when none is open. The toolbar, Save, Save
		/// As and Export all refuse to act while it is null.
		/// </summary>
		string m_CurrentProject = null;
		/// <summary>
		/// Set by edits, layer changes and mask changes. A successful save clears it, and so does
		/// the end of a load; CanClose prompts only while it is set.
		/// </summary>
		bool m_Dirty;

		/// <summary>
		/// The multi-way viewer palette. ViewClosed sets it to null so the Edit menu can build a
		/// new one.
		/// </summary>
		MultiWayFloat m_Floater = null;
		private Project m_Project = null;
		/// <summary>
		/// Created on the first ShowLiveReport and reused until LiveReportClosed sets it back to
		/// null.
		/// </summary>
		LiveReport m_LiveReport = null;
		private ComboBox ctlZoom;
		private MenuItem menuFileRecentProjects;
		private MenuItem menuFileRecentProject1;
		private MenuItem menuFileRecentProject2;
		private MenuItem menuFileRecentProject3;
		private MenuItem menuFileRecentProject4;
		private MenuItem menuItem3;
		private MenuItem menuFilePageSetup;
		private MenuItem menuFilePrint;
		private MenuItem menuItem6;
		private bool m_TrackingHilite = false;
		private MenuItem menuItem13;
		private MenuItem menuEditViewer;
		private MenuItem menuFileSaveAs;
		private MenuItem menuFileExport;

        /// <summary>
        /// Set by the constructor. ShowHelpFile uses it as the owner of its error box.
        /// </summary>
        public static VisualModel MainWnd;
        private MenuItem menuItem14;
        private Panel infoPanel;
		/// <summary>
		/// Read and written only through the Overlays property in this class.
		/// </summary>
		ArrayList overlays = null;
		private DataLayerItem m_UnderlayLayer = null;
        private MenuItem menuItem17;
        private Splash splash1;
        /// <summary>
        /// Starts at half opacity. The UnderlayTransparency setter repaints the pane each time it
        /// changes.
        /// </summary>
        float m_UnderlayTransparency = 0.5f;
        private MenuItem menuItem16;
        private MenuItem menuHelpUserGuide;
        private MenuItem menuHelpWebsite;
        private MenuItem menuHelpPartners;
        private MenuItem menuItem5;
        private MenuItem menuItem15;
        /// <summary>
        /// Set only inside ChangeZoom, so that choosing the combo item from code does not write the
        /// zoom back to the pane and reset its scrollers.
        /// </summary>
        private bool m_NoUpdateZoom = false;
        int m_TrackingButton = -1;

		/// <summary>
		/// Create the window.
		/// </summary>
		public VisualModel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Localise the new window.
            I18n.Localise(this);

            // Published here so that other code can reach the window through MainWnd.
            MainWnd = this;

			Logger.Log("Loading icons");
			// Icons are resources embedded in the assembly and looked up by name relative to this
			// type's namespace. A missing name throws, and construction stops there.
			magnifyIcon = new Icon(GetType(), "magnifyIcon.ico");
			dragIcon = new Icon(GetType(), "drag.ico");
			arrowIcon = new Icon(GetType(), "arrowIcon.ico");

			primaryIcon = new Icon(GetType(), "primary.ico");
			overlayIcon = new Icon(GetType(), "overlay.ico");
			maskIcon = new Icon(GetType(), "mask.ico");
			classifiedIcon = new Icon(GetType(), "classified.ico");
			reclassIcon = new Icon(GetType(), "reclass.ico");
			twoWayIcon = new Icon(GetType(), "TwoWay.ico");
			multiWayIcon = new Icon(GetType(), "MultiWay.ico");
			compositeIcon = new Icon(GetType(), "Composite.ico");
			folderIcon = new Icon(GetType(), "folderIcon.ico");
			// The "Icons." prefix names a resource subfolder within that namespace.
			catDocIcon = new Icon(GetType(), "Icons.catDocIcon.ico");
			docIcon = new Icon(GetType(), "Icons.docIcon.ico");
			stackIcon = new Icon(GetType(), "Icons.stackIcon.ico");
			folderPlusBitmap = new Bitmap(GetType(), "folderPlus.bmp");
			folderMinusBitmap = new Bitmap(GetType(), "folderMinus.bmp");
			openProjectIcon = new Icon(GetType(), "openProject.ico");
			saveProjectIcon = new Icon(GetType(), "saveProject.ico");

			Logger.Log("Creating mask popup");
			// Made now, before ResetCaption below, because the caption reads the current mask name
			// from this popup. No project is loaded yet, so nothing is reloaded into it.
			DemandCreateMaskPopup();

			// Delays are in milliseconds: 1 s before a tip shows, 5 s on screen, and 0.5 s between
			// tips.
			m_Tip = new ToolTip();
			m_Tip.AutoPopDelay = 5000;
			m_Tip.InitialDelay = 1000;
			m_Tip.ReshowDelay = 500;

			// Index 3 is the 100% entry, which ctlZoom_SelectedIndexChanged maps to 2^(3-3) = 1.
			ctlZoom.SelectedIndex = 3;

			ResetCaption();
            // The splash fills the client area until DismissSplash hides it when a project is
            // opened or created.
            splash1.Dock = DockStyle.Fill;

            // Shown before the startup dialogs so that they have a visible owner. The Load handler
            // runs at this point, which hides the tools and restores the saved window position.
            Show();



            Logger.Log("Checking disclaimer");
            // The disclaimer is shown once; its registry flag is then cleared.
            if (DisplayDisclaimer())
            {
                Disclaimer dlg = new Disclaimer();
                dlg.ShowDialog(this);

                MarkDisclaimerShown();
            }

            Logger.Log("Checking registration");
            // Cancelling registration does not close the window here. It sets gAutoClose, and Main
            // then returns without running the message loop.
            if(!IsRegistered())
            {
                var dlg = new Dialogs.Registration();
                if (DialogResult.OK != dlg.ShowDialog(this))
                {
                    gAutoClose = true;
                }
                else
                {
                    MarkRegistered();
                }
            }

            Logger.Log("Checking sample");
            string nrmSamplePath = null;
		    // Sample folder installed beside the executable; its contents are copied out to make
		    // an editable project.
		    string samplePath = System.IO.Path.Combine(Application.StartupPath, "Sample");
            // The data-pack sample takes priority when it exists. Neither prompt appears once the
            // data-pack sample has been offered, or when registration was cancelled.
            if (NRMSampleAvailable(out nrmSamplePath) && !NRMSampleShown() && !gAutoClose)
            {
                if(DialogResult.Yes == 
                    MessageBox.Show(this, "A sample project was installed with the NRM Toolkit Datapack.\r\n\r\n" +
                        "Would you like MCAS to open it for you?", Application.ProductName, 
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    OpenFile(nrmSamplePath);
                }

                // Marked as shown whatever the answer, so the question is asked only once.
                MarkNRMSampleShown();
            }
            else if (!SampleShown() && !NRMSampleShown() && !gAutoClose && Directory.Exists(samplePath))
            {
                if (DialogResult.Yes == 
                    MessageBox.Show(this, "A sample project was installed with MCAS.\r\n\r\n" +
                        "Would you like MCAS to open it for you?\r\n" +
                        "Please note it may take a few minutes to copy.", Application.ProductName,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    // The copy goes into a folder under the user's documents folder.
                    string sampleFolder = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal), 
                        "Sample MCAS32 Project");
                    string sampleProject = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal), 
                        "Sample MCAS32 Project\\soils_at_risk.mcas");

                    // Check whether this has been done already
                    if(!Directory.Exists(sampleFolder) || !File.Exists(sampleProject))
                    {
                        // Arguments are the target first and the source second.
                        CopyFolder(sampleFolder, samplePath);

                        OpenFile(sampleProject);
                    }
                }

                MarkSampleShown();
            }
        }

        /// <summary>
        /// Stop showing the splash screen.
        /// </summary>
        private void DismissSplash()
        {
            // Reverses the hiding done in VisualModel_Load. The zoom combo is brought to the front
            // because it sits over the toolbar's area.
            splash1.Hide();

            ctlMapToolbar.Show();
            ctlVisualPane.Show();
            infoPanel.Show();
            ctlZoom.Show();
            ctlZoom.BringToFront();
        }

		/// <summary>
		/// Remember that our model has changed and needs to be saved
		/// </summary>
		public void MarkDirty()
		{
			m_Dirty = true;
		}

		/// <summary>
		/// Set or get the allowable overlays.
		/// </summary>
		public ArrayList Overlays { get { return overlays; } set { overlays = value; } }

		/// <summary>
		/// Set or get which layer should appear as the 'underlay' on the bottom of the visual pane.
		/// </summary>
		public DataLayerItem UnderlayLayer
		{
			get { return m_UnderlayLayer; }
			set 
            { 
                m_UnderlayLayer = value;
                // The pane shows its transparency slider only while an underlay layer is set.
                ctlVisualPane.TransparentSliderVisible = (value != null);
                ctlVisualPane.Invalidate();
            }
		}

		/// <summary>
		/// Set or get how transparent we are making the 'underlay' drawing on the bottom of 
		/// the visual pane.
		/// </summary>
		public float UnderlayTransparency
		{
			get { return m_UnderlayTransparency; }
			set { m_UnderlayTransparency = value; ctlVisualPane.Invalidate(); }
		}

		public void CloseTransparency()
		{
			// Goes through the property setter so the slider is hidden and the pane repainted.
			UnderlayLayer = null;
		}


		/// <summary>
		/// Recursively copies sourcePath into targetPath, with the target first in the argument
		/// list. File.Copy does not overwrite here, so a file that already exists throws and stops
		/// the copy part way.
		/// </summary>
		private void CopyFolder(string targetPath, string sourcePath)
		{
			if (!System.IO.Directory.Exists(targetPath))
			{
				System.IO.Directory.CreateDirectory(targetPath);
			}

			//Copy all of the files
			foreach (string dirPath in System.IO.Directory.GetFiles(sourcePath))         
			{
				System.IO.File.Copy(dirPath, System.IO.Path.Combine(targetPath, System.IO.Path.GetFileName(dirPath)));
			}

			//Now copy all of the directories
			foreach (string newPath in System.IO.Directory.GetDirectories(sourcePath)) 
			{
				// Each subfolder keeps its name under the matching target folder.
				CopyFolder(System.IO.Path.Combine(targetPath, System.IO.Path.GetFileName(newPath)), newPath);
			}
		}

		/// <summary>
		/// Rebuilds layers so that each one follows any layer that feeds it. A layer is deferred
		/// while another layer still waiting in the list influences it.
		/// </summary>
		private void RebuildLayers(List<DataLayerItem> layers)
		{
			List<DataLayerItem> toRebuild = new List<DataLayerItem>(layers);

			// Each pass of the inner loop rebuilds exactly one layer and then breaks, so the outer
			// loop runs once per layer. Example: for [B, A] where A influences B, B is skipped
			// because A influences it; A is rebuilt and removed; the next pass rebuilds B.
			while(toRebuild.Count > 0)
			for(int i = 0; i < toRebuild.Count; i ++)
			{
				bool otherLayerInfluenced = false;
				DataLayerItem thisItem = toRebuild[i];

				for(int j = 0; j < toRebuild.Count; j ++)
				if(i != j && toRebuild[j].InfluencesLayer(thisItem))
				{
					otherLayerInfluenced = true;
					break;
				}

				// When every remaining layer is influenced by another one, as in a cycle, the last
				// one is rebuilt anyway. Without this fallback the loop would never end.
				if(!otherLayerInfluenced || i == toRebuild.Count - 1)
				{
					// The order matters here: the layer is recomputed, then its cached bitmap is
					// dropped so the next paint draws the new data, then listeners are told it
					// changed.
					thisItem.UpdateLayer(true);
					thisItem.ClearBitmapCache();
					thisItem.FireChanged();

					toRebuild.Remove(thisItem);
					break;
				}
			}
		}



		#region Registry Loading/Saving

		/// <summary>
		/// Reads a true/false flag under the application's per-user key. Values written with
		/// SetValue(bool) are stored as the strings "True" and "False" and are parsed back here. A
		/// value that is not a string gives defaultValue, and an unparsable string throws
		/// FormatException to the caller.
		/// </summary>
		private bool RegistryFlag(string keyName, bool defaultValue)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\QUADERIO\\MCAS");
			if(key == null)
			{
				return true;
			}

			object val = key.GetValue(keyName);

			if(val == null)
			{
				return defaultValue;
			}

			bool deref = defaultValue;

			if(val is string)
			{
				deref = bool.Parse((string) val);
			}

			return deref;
		}

        /// <summary>
        /// Load a window position from the registry.
        /// </summary>
        private void LoadWindowPosition()
        {
            try
            {
                // Open the windows save information.
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\QUADERIO\\MCAS");
                if (key == null)
                {
                    return;
                }

                // Get the flag string.
                string posString = key.GetValue("MainWindowPosition") as string;
                if (posString == null)
                {
                    return;
                }
                // Stored as "left,top,width,height", for example "100,50,1036,492". Too few parts
                // or a non-number throws inside the try; any fields set before the failure keep
                // their new values.
                string[] parts = posString.Split(',');

                // Get the window dimensions.
                Left = int.Parse(parts[0]);
                Top = int.Parse(parts[1]);
                Width = int.Parse(parts[2]);
                Height = int.Parse(parts[3]);
                Logger.Log("Saved window position " + Left + "," + Top + "," + Width + "," + Height);
            }
            catch (Exception)
            {
                // All set to default.
                Logger.Log("Exception loading window position");
            }
        }

        /// <summary>
        /// Save the current window position.
        /// </summary>
        private void SaveWindowPosition()
        {
            // Don't save when minimized.
            if (WindowState == FormWindowState.Minimized)
            {
                return;
            }

            // Open the registry key.
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\QUADERIO\\MCAS");
            if (key == null)
            {
                return;
            }

            // Store the windows dimensions.
            string position = Left + "," + Top + "," + Width + "," + Height;
            // Same comma-separated format that LoadWindowPosition parses.
            key.SetValue("MainWindowPosition", position);
            key.Close();
        }

		#endregion

		#pragma warning disable 1591 // Public method disregarded
        /// <summary>
        /// Return the visual pane object.
        /// </summary>
		public VisualPane Pane
		{
			get { return ctlVisualPane; }
		}


		private bool DisplayDisclaimer()
		{
			return RegistryFlag("ShowDisclaimer", true);
		}

		private bool IsRegistered()
		{
			return RegistryFlag("IsRegistered", false);
		}

		/// <summary>
		/// Finds the data-pack folder under a separate per-user key and prefers the 5k sample over
		/// the 1k one. nrmSamplePath stays null whenever the result is false.
		/// </summary>
		private bool NRMSampleAvailable(out string nrmSamplePath)
		{
			nrmSamplePath = null;

			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\QUADERIO\\DataPack");
			if(key == null)
			{
				return false;
			}

			string path = key.GetValue("DataPackDir") as string;

			if(path == null)
			{
				return false;
			}

			// Check for specific files here!

            // First check for the 5k dataset.
            string mcasFile = Path.Combine(path, "5k Dataset\\sample_5k.mcas");
            if(File.Exists(mcasFile))
            {
                nrmSamplePath = mcasFile;
                return true;
            }

            // Fall back on the smaller 1k dataset.
			mcasFile = Path.Combine(path, "1k Dataset\\sample_1k.mcas");
			if(File.Exists(mcasFile))
			{
				nrmSamplePath = mcasFile;
				return true;
			}

			return false;
		}

		private bool SampleShown()
		{
			return RegistryFlag("SampleShown", false);
		}

		private bool NRMSampleShown()
		{
			return RegistryFlag("NRMSampleShown", false);
		}


		private void MarkDisclaimerShown()
		{
			// Stores false so DisplayDisclaimer returns false on later launches. If the key cannot
			// be created, nothing is recorded and the disclaimer shows again.
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\QUADERIO\\MCAS");
			if(key == null)
			{
				return;
			}

			key.SetValue("ShowDisclaimer", false);
			key.Close();
		}

		private void MarkRegistered()
		{
			// Stored as the string "True", which RegistryFlag parses back.
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\QUADERIO\\MCAS");
			if(key == null)
			{
				return;
			}

			key.SetValue("IsRegistered", true);
			key.Close();
		}

		private void MarkSampleShown()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\QUADERIO\\MCAS");
			if(key == null)
			{
				return;
			}

			key.SetValue("SampleShown", true);
			key.Close();
		}

		private void MarkNRMSampleShown()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\QUADERIO\\MCAS");
			if(key == null)
			{
				return;
			}

			key.SetValue("NRMSampleShown", true);
			key.Close();
		}

		/// <summary>
		/// Creates the mask popup once, hooks its events and keeps it hidden. On every call,
		/// including the first, it reloads the open project into the popup.
		/// </summary>
		private void DemandCreateMaskPopup()
		{
			if(m_Mask == null)
			{
				m_Mask = new MaskPopup();
				m_Mask.MaskChanged += new MaskChangedEvent(m_Mask_MaskChanged);
				m_Mask.MaskModeChanged += new MaskModeChangedEvent(Mask_MaskModeChanged);
				m_Mask.PopupCancelled += new PopupCancelEvent(ClosePopup);
				m_Mask.Visible = false;
				// Added to the form's own controls so it can be shown over the pane without a
				// separate window.
				Controls.Add(m_Mask);
			}

			if (m_Project != null)
				m_Mask.Reload(m_Project);
		}

		/// <summary>
		/// Create an overlay popup.
		/// </summary>
		public void DemandCreateOverlay()
		{
			// Creates the overlay popup once, hands it the project's overlay colour map, and makes
			// it the pane's overlay source.
			if(m_Overlay == null)
			{
				m_Overlay = new OverlayPopup();
				m_Overlay.OverlayChanged += new OverlaysChangedEvent(model_OverlaysChanged);
				m_Overlay.PopupCancelled += new PopupCancelEvent(ClosePopup);
				m_Overlay.ColorChanged += new ColorChangedEvent(model_ColorChanged);
				Controls.Add(m_Overlay);
				m_Overlay.Visible = false;
				if (m_Project != null)
				{
					m_Overlay.ColorMap = m_Project.OverlayColors;
				}
				else
				{
					m_Overlay.ColorMap = null;
				}

				ctlVisualPane.Overlays = m_Overlay;
				ctlVisualPane.Invalidate();
			}

			// Reloads from the data folder on every call while a project path is set, so each
			// toolbar click refreshes the list.
			if(m_CurrentProject != null)
			{
				m_Overlay.Reload(DataFolder);
			}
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualModel));
            this.ctlToolbarImages = new System.Windows.Forms.ImageList(this.components);
            this.ctlMapToolbar = new System.Windows.Forms.PictureBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuFileNew = new System.Windows.Forms.MenuItem();
            this.menuFileOpen = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuFileSave = new System.Windows.Forms.MenuItem();
            this.menuFileSaveAs = new System.Windows.Forms.MenuItem();
            this.menuFileExport = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuFilePageSetup = new System.Windows.Forms.MenuItem();
            this.menuFilePrint = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuFileRecentProjects = new System.Windows.Forms.MenuItem();
            this.menuFileRecentProject1 = new System.Windows.Forms.MenuItem();
            this.menuFileRecentProject2 = new System.Windows.Forms.MenuItem();
            this.menuFileRecentProject3 = new System.Windows.Forms.MenuItem();
            this.menuFileRecentProject4 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuFileExit = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.menuEditViewer = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuHelpUserGuide = new System.Windows.Forms.MenuItem();
            this.menuHelpWebsite = new System.Windows.Forms.MenuItem();
            this.menuHelpPartners = new System.Windows.Forms.MenuItem();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.menuItem17 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem15 = new System.Windows.Forms.MenuItem();
            this.ctlZoom = new System.Windows.Forms.ComboBox();
            this.infoPanel = new System.Windows.Forms.Panel();
            this.ctlVisualPane = new PRITAVIO.VisualPane();
            this.splash1 = new PRITAVIO.Controls.Splash();
            ((System.ComponentModel.ISupportInitialize)(this.ctlMapToolbar)).BeginInit();
            this.SuspendLayout();
            // 
            // ctlToolbarImages
            // 
            this.ctlToolbarImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ctlToolbarImages.ImageStream")));
            this.ctlToolbarImages.TransparentColor = System.Drawing.Color.Silver;
            this.ctlToolbarImages.Images.SetKeyName(0, "");
            this.ctlToolbarImages.Images.SetKeyName(1, "");
            this.ctlToolbarImages.Images.SetKeyName(2, "");
            // 
            // ctlMapToolbar
            // 
            this.ctlMapToolbar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.ctlMapToolbar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(217)))), ((int)(((byte)(237)))));
            this.ctlMapToolbar.Location = new System.Drawing.Point(336, 0);
            this.ctlMapToolbar.Name = "ctlMapToolbar";
            this.ctlMapToolbar.Size = new System.Drawing.Size(700, 68);
            this.ctlMapToolbar.TabIndex = 2;
            this.ctlMapToolbar.TabStop = false;
            this.ctlMapToolbar.Paint += new System.Windows.Forms.PaintEventHandler(this.ctlMapToolbar_Paint);
            this.ctlMapToolbar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ctlMapToolbar_MouseDown);
            this.ctlMapToolbar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ctlMapToolbar_MouseMove);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem7,
            this.menuItem6});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFileNew,
            this.menuFileOpen,
            this.menuItem4,
            this.menuFileSave,
            this.menuFileSaveAs,
            this.menuFileExport,
            this.menuItem2,
            this.menuFilePageSetup,
            this.menuFilePrint,
            this.menuItem14,
            this.menuFileRecentProjects,
            this.menuItem3,
            this.menuFileExit});
            this.menuItem1.Text = "&File";
            this.menuItem1.Popup += new System.EventHandler(this.VisualModel_MenuStart);
            // 
            // menuFileNew
            // 
            this.menuFileNew.Index = 0;
            this.menuFileNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.menuFileNew.Text = "&New...";
            this.menuFileNew.Click += new System.EventHandler(this.menuFileNew_Click);
            // 
            // menuFileOpen
            // 
            this.menuFileOpen.Index = 1;
            this.menuFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuFileOpen.Text = "&Open...";
            this.menuFileOpen.Click += new System.EventHandler(this.menuFileOpen_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 2;
            this.menuItem4.Text = "-";
            // 
            // menuFileSave
            // 
            this.menuFileSave.Index = 3;
            this.menuFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuFileSave.Text = "&Save";
            this.menuFileSave.Click += new System.EventHandler(this.menuFileSave_Click);
            // 
            // menuFileSaveAs
            // 
            this.menuFileSaveAs.Index = 4;
            this.menuFileSaveAs.Text = "Save &As...";
            this.menuFileSaveAs.Click += new System.EventHandler(this.menuFileSaveAs_Click);
            // 
            // menuFileExport
            // 
            this.menuFileExport.Index = 5;
            this.menuFileExport.Text = "&Export...";
            this.menuFileExport.Click += new System.EventHandler(this.menuFileExport_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 6;
            this.menuItem2.Text = "-";
            // 
            // menuFilePageSetup
            // 
            this.menuFilePageSetup.Index = 7;
            this.menuFilePageSetup.Text = "Page Set&up...";
            this.menuFilePageSetup.Click += new System.EventHandler(this.menuFilePageSetup_Click);
            // 
            // menuFilePrint
            // 
            this.menuFilePrint.Index = 8;
            this.menuFilePrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.menuFilePrint.Text = "&Print...";
            this.menuFilePrint.Click += new System.EventHandler(this.menuFilePrint_Click);
            // 
            // menuItem14
            // 
            this.menuItem14.Index = 9;
            this.menuItem14.Text = "-";
            // 
            // menuFileRecentProjects
            // 
            this.menuFileRecentProjects.Index = 10;
            this.menuFileRecentProjects.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFileRecentProject1,
            this.menuFileRecentProject2,
            this.menuFileRecentProject3,
            this.menuFileRecentProject4});
            this.menuFileRecentProjects.Text = "Recent Pro&jects";
            // 
            // menuFileRecentProject1
            // 
            this.menuFileRecentProject1.Index = 0;
            this.menuFileRecentProject1.Text = "project1";
            this.menuFileRecentProject1.Visible = false;
            this.menuFileRecentProject1.Click += new System.EventHandler(this.menuFileRecentProject1_Click);
            // 
            // menuFileRecentProject2
            // 
            this.menuFileRecentProject2.Index = 1;
            this.menuFileRecentProject2.Text = "project2";
            this.menuFileRecentProject2.Visible = false;
            this.menuFileRecentProject2.Click += new System.EventHandler(this.menuFileRecentProject1_Click);
            // 
            // menuFileRecentProject3
            // 
            this.menuFileRecentProject3.Index = 2;
            this.menuFileRecentProject3.Text = "project3";
            this.menuFileRecentProject3.Visible = false;
            this.menuFileRecentProject3.Click += new System.EventHandler(this.menuFileRecentProject1_Click);
            // 
            // menuFileRecentProject4
            // 
            this.menuFileRecentProject4.Index = 3;
            this.menuFileRecentProject4.Text = "project4";
            this.menuFileRecentProject4.Visible = false;
            this.menuFileRecentProject4.Click += new System.EventHandler(this.menuFileRecentProject1_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 11;
            this.menuItem3.Text = "-";
            // 
            // menuFileExit
            // 
            this.menuFileExit.Index = 12;
            this.menuFileExit.Text = "E&xit";
            this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 1;
            this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem8,
            this.menuItem9,
            this.menuItem10,
            this.menuItem11,
            this.menuItem12,
            this.menuItem13,
            this.menuEditViewer});
            this.menuItem7.Text = "&Edit";
            // 
            // menuItem8
            // 
            this.menuItem8.Enabled = false;
            this.menuItem8.Index = 0;
            this.menuItem8.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
            this.menuItem8.Text = "&Undo";
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 1;
            this.menuItem9.Text = "-";
            // 
            // menuItem10
            // 
            this.menuItem10.Enabled = false;
            this.menuItem10.Index = 2;
            this.menuItem10.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.menuItem10.Text = "Cu&t";
            // 
            // menuItem11
            // 
            this.menuItem11.Enabled = false;
            this.menuItem11.Index = 3;
            this.menuItem11.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.menuItem11.Text = "&Copy";
            // 
            // menuItem12
            // 
            this.menuItem12.Enabled = false;
            this.menuItem12.Index = 4;
            this.menuItem12.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.menuItem12.Text = "&Paste";
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 5;
            this.menuItem13.Text = "-";
            // 
            // menuEditViewer
            // 
            this.menuEditViewer.Index = 6;
            this.menuEditViewer.Text = "Show Viewer";
            this.menuEditViewer.Click += new System.EventHandler(this.menuEditViewer_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 2;
            this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHelpUserGuide,
            this.menuHelpWebsite,
            this.menuHelpPartners,
            this.menuItem16,
            this.menuItem17,
            this.menuItem5,
            this.menuItem15});
            this.menuItem6.Text = "&Help";
            // 
            // menuHelpUserGuide
            // 
            this.menuHelpUserGuide.Index = 0;
            this.menuHelpUserGuide.Text = "User Guide";
            this.menuHelpUserGuide.Click += new System.EventHandler(this.menuHelpUserGuide_Click);
            // 
            // menuHelpWebsite
            // 
            this.menuHelpWebsite.Index = 1;
            this.menuHelpWebsite.Text = "MCAS-S website";
            this.menuHelpWebsite.Click += new System.EventHandler(this.menuHelpWebsite_Click);
            // 
            // menuHelpPartners
            // 
            this.menuHelpPartners.Index = 2;
            this.menuHelpPartners.Text = "Development Partners";
            this.menuHelpPartners.Click += new System.EventHandler(this.menuHelpPartners_Click);
            // 
            // menuItem16
            // 
            this.menuItem16.Index = 3;
            this.menuItem16.Text = "-";
            // 
            // menuItem17
            // 
            this.menuItem17.Index = 4;
            this.menuItem17.Text = "&Disclaimer";
            this.menuItem17.Click += new System.EventHandler(this.menuItem17_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 5;
            this.menuItem5.Text = "-";
            // 
            // menuItem15
            // 
            this.menuItem15.Index = 6;
            this.menuItem15.Text = "About MCASS-S";
            this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click_1);
            // 
            // ctlZoom
            // 
            this.ctlZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlZoom.Items.AddRange(new object[] {
            "12%",
            "25%",
            "50%",
            "100%",
            "200%",
            "400%",
            "800%"});
            this.ctlZoom.Location = new System.Drawing.Point(360, 6);
            this.ctlZoom.Name = "ctlZoom";
            this.ctlZoom.Size = new System.Drawing.Size(56, 21);
            this.ctlZoom.TabIndex = 3;
            this.ctlZoom.SelectedIndexChanged += new System.EventHandler(this.ctlZoom_SelectedIndexChanged);
            this.ctlZoom.SelectionChangeCommitted += new System.EventHandler(this.ctlZoom_SelectionChangeCommitted);
            // 
            // infoPanel
            // 
            this.infoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.infoPanel.AutoScroll = true;
            this.infoPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(217)))), ((int)(((byte)(237)))));
            this.infoPanel.Location = new System.Drawing.Point(0, 0);
            this.infoPanel.Margin = new System.Windows.Forms.Padding(0);
            this.infoPanel.Name = "infoPanel";
            this.infoPanel.Size = new System.Drawing.Size(336, 492);
            this.infoPanel.TabIndex = 4;
            this.infoPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.infoPanel_Paint);
            // 
            // ctlVisualPane
            // 
            this.ctlVisualPane.AllowDrop = true;
            this.ctlVisualPane.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ctlVisualPane.BackColor = System.Drawing.SystemColors.Window;
            this.ctlVisualPane.Expanded = false;
            this.ctlVisualPane.Location = new System.Drawing.Point(336, 68);
            this.ctlVisualPane.Model = null;
            this.ctlVisualPane.Name = "ctlVisualPane";
            this.ctlVisualPane.Project = null;
            this.ctlVisualPane.Size = new System.Drawing.Size(700, 424);
            this.ctlVisualPane.TabIndex = 0;
            this.ctlVisualPane.ZoomFactor = 1F;
            // 
            // splash1
            // 
            this.splash1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(222)))), ((int)(((byte)(214)))));
            this.splash1.Location = new System.Drawing.Point(688, 400);
            this.splash1.Name = "splash1";
            this.splash1.Size = new System.Drawing.Size(552, 344);
            this.splash1.TabIndex = 0;
            // 
            // VisualModel
            // 
            this.AllowDrop = true;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1036, 492);
            this.Controls.Add(this.infoPanel);
            this.Controls.Add(this.ctlZoom);
            this.Controls.Add(this.ctlMapToolbar);
            this.Controls.Add(this.ctlVisualPane);
            this.Controls.Add(this.splash1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "VisualModel";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Multi-criteria Analysis Shell";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.VisualModel_Closing);
            this.Load += new System.EventHandler(this.VisualModel_Load);
            this.MenuStart += new System.EventHandler(this.VisualModel_MenuStart);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.VisualModel_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.ctlMapToolbar)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// Logging starts before anything else so that every startup step is recorded.
			Logger.StartLogging();

			string language = Application.CurrentCulture.TwoLetterISOLanguageName;
			string region = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;

			// The UI text is chosen from the two-letter language and region codes of the current
			// culture.
			I18n.Initialise(language, region);

			Application.EnableVisualStyles();

			Logger.Log("Startup");
			// The constructor shows the window and runs all the startup dialogs before it returns.
			VisualModel initialWnd = new VisualModel();

		    // After a cancelled registration, Main returns here and the process ends without a
		    // message loop.
		    if (!gAutoClose)
		    {
		        // Start a project if one was specified.
                if (args.Length > 0)
                {
                    // The first command-line argument is taken as a project path; OpenFile reports
                    // a missing or incompatible file itself.
                    initialWnd.OpenFile(args[0]);
                }

                // Sends us back to an active window.
                Logger.Log("Run");
                Application.Run(initialWnd);
            }

		}

		/// <summary>
		/// Setup things when we start.
		/// </summary>
		private void VisualModel_Load(object sender, System.EventArgs e)
		{
			// The saved size is given here, after the form's scaling (which would widen a size
			// given earlier), and while the tools are shown, so that they follow it.
			Logger.Log("Loading window position");
			// The saved position is applied here, after the designer's layout.
			LoadWindowPosition();
			Logger.Log("Window position loaded");

			// The tools stay hidden behind the splash until a project is opened or created;
			// DismissSplash shows them again.
			ctlMapToolbar.Hide();
			ctlVisualPane.Hide();
			infoPanel.Hide();
			ctlZoom.Hide();

			ctlVisualPane.SelectionChanged += new LayerSelectionEvent(ctlVisualPane_SelectedLayerChanged);
			ctlVisualPane.LayersChanged += new LayersChangedEvent(ctlVisualPane_LayersChanged);

			// Gives the pane its back-reference to this window.
			ctlVisualPane.Model = this;

			// Set up a multiway viewer palette
			m_Floater = new MultiWayFloat();
			// As an owned form, the palette stays above this window and closes with it.
			AddOwnedForm(m_Floater);
			m_Floater.Visible = true;
		}

		/// <summary>
		/// Let us know that the viewer window got closed.
		/// </summary>
		public void ViewClosed()
		{
			// Lets menuEditViewer_Click build a new palette later.
			m_Floater = null;
		}

		/// <summary>
		/// Tell the multi-way palette what the current internal item is.
		/// </summary>
		public void UpdateMultiWayPalette(DataLayerItem layer, float dx, float dy)
		{
			// Ignored while the palette is closed.
			if(m_Floater != null)
			{
				m_Floater.SetCurrentItem(layer, dx, dy);
			}
		}

		/// <summary>
		/// Get a list of layers which are not affected recursively by this layer.
		/// </summary>
		private List<DataLayerItem> GetNonInfluencedLayers(DataLayerItem target, bool requireClasses)
		{
			// Collects every project layer that the target does not influence. With requireClasses
			// set, it keeps only layers that have classes. The editors offer this list as input
			// choices.
			List<DataLayerItem> values = new List<DataLayerItem>();

			foreach(DataLayerItem candidate in m_Project.Layers)
			{
				if(target.InfluencesLayer(candidate) == false)
				{
					if(!requireClasses || candidate.HasClasses())
					{
						values.Add(candidate);
					}
				}
			}

			// Sorted with LayerNameSorter so the editors list the layers in a stable order.
			values.Sort(new LayerNameSorter());
			return values;
		}

		private void ctlVisualPane_LayersChanged(VisualPane pane)
		{
			m_Dirty = true;
		}

		private void CloseEditor()
		{
			if(m_CurrentEditor != null)
			{
				// Removed from the panel before it is disposed, and the field is cleared so a
				// second call does nothing.
				infoPanel.Controls.Remove(m_CurrentEditor);
				m_CurrentEditor.Dispose();
				m_CurrentEditor = null;
			}
		}

		/// <summary>
		/// Clear any popups or editors that might be hanging around
		/// </summary>
		public void ClearContext()
		{
			// Used before any selection, load or new project, so that no popup or editor from the
			// old state survives.
			ClosePopup();
			CloseEditor();
		}

        /// <summary>
        /// Update the editor to match the selection.
        /// </summary>
		public void ctlVisualPane_SelectedLayerChanged()
		{
			// The selection is read first, and ClearContext then removes the old editor before a
			// new one is added to the panel.
			DataLayerItem singleLayer = ctlVisualPane.SingleSelectedLayer;

			ClearContext();

			// Only a single selection gets a type editor. A broken layer leaves the panel visible
			// but empty.
			if(singleLayer != null && ctlVisualPane.IsSingleSelectedLayer)
			{
				infoPanel.Visible = true;

				if(!singleLayer.IsBroken)
				{
					// The grayscale-classified check must come before the plain primary case;
					// otherwise such a layer would get a PrimaryEditor.
					if (singleLayer.Type == DataLayerType.PrimaryLayer && singleLayer.IsGrayscaleClassified())
					{
						ClassifiedEditor c = new ClassifiedEditor(singleLayer);

						infoPanel.Controls.Add(c);

						m_CurrentEditor = c;
					}
					else if (singleLayer.Type == DataLayerType.PrimaryLayer)
					{
						PrimaryEditor pe = new PrimaryEditor();
						pe.Layer = singleLayer;
						pe.Changed += new LayerChangedEvent(ctlEditor_Changed);
						pe.TypeChanged += new LayerTypeChangedEvent(ctlEditor_TypeChanged);

						infoPanel.Controls.Add(pe);
						m_CurrentEditor = pe;
					}
					else if (singleLayer.Type == DataLayerType.TwoWayLayer)
					{
						TwoWayEditor twe = new TwoWayEditor();
						twe.Layers = GetNonInfluencedLayers(singleLayer, true);
						twe.Layer = singleLayer;
						twe.Changed += new LayerChangedEvent(ctlEditor_Changed);

						infoPanel.Controls.Add(twe);
						m_CurrentEditor = twe;
					}
					else if (singleLayer.Type == DataLayerType.MultiWayLayer)
					{
						// Multi-way and two-way editors are offered only classed layers that this
						// layer does not feed.
						MultiWayEditor mwe = new MultiWayEditor(GetNonInfluencedLayers(singleLayer, true), singleLayer);

						mwe.Changed += new LayerChangedEvent(ctlEditor_Changed);

						infoPanel.Controls.Add(mwe);
						m_CurrentEditor = mwe;
					}
					else if (singleLayer.Type == DataLayerType.CompositeLayer)
					{
						// The composite editor also accepts layers without classes, and it
						// receives the project as well.
						CompositeEditor ce = new CompositeEditor(m_Project, GetNonInfluencedLayers(singleLayer, false), singleLayer);
						ce.Changed += new LayerChangedEvent(ctlEditor_Changed);

						infoPanel.Controls.Add(ce);
						m_CurrentEditor = ce;
					}
					else if(singleLayer.Type == DataLayerType.DiskCategoricalData 
						|| singleLayer.Type == DataLayerType.DiskNumericalCategorical 
						|| singleLayer.Type == DataLayerType.ReclassLayer
						|| singleLayer.Type == DataLayerType.ReclassNumericalLayer)
					{
						CategoricalEditor ce = new CategoricalEditor();
						ce.Layers = GetNonInfluencedLayers(singleLayer, true);
						ce.Layer = singleLayer;
						ce.Changed += new LayerChangedEvent(ctlEditor_Changed);
						ce.TypeChanged += new LayerTypeChangedEvent(ctlEditor_TypeChanged);
						// Only the categorical editor is docked to fill the panel; the other
						// editors keep their own size.
						ce.Dock = DockStyle.Fill;
						infoPanel.Controls.Add(ce);
						m_CurrentEditor = ce;
					}
					else if(singleLayer.Type == DataLayerType.DiskClassifiedData)
					{
						ClassifiedEditor c = new ClassifiedEditor(singleLayer);

						infoPanel.Controls.Add(c);

						m_CurrentEditor = c;
					}
					else if(singleLayer.Type == DataLayerType.UserLayer)
					{
						PaintEditor pe = new PaintEditor(singleLayer);

						infoPanel.Controls.Add(pe);

						m_CurrentEditor = pe;
					}
					else if(singleLayer.Type == DataLayerType.OverlayRange)
					{
						OverlayRangeEditor ore = new OverlayRangeEditor(m_Project, singleLayer);

						infoPanel.Controls.Add(ore);
						m_CurrentEditor = ore;
					}
				}
			}
			else if(ctlVisualPane.IsMultiSel)
			{
				infoPanel.Visible = true;

				MultiEditor me = new MultiEditor();
				me.SetVisualPane(ctlVisualPane);

				infoPanel.Controls.Add(me);

				m_CurrentEditor = me;
			}

		}

		private void ctlEditor_Changed(DataLayerItem layer)
		{
			m_Dirty = true;

			// A repaint is enough here because the editor has already changed the layer.
			ctlVisualPane.Invalidate();
		}

		private void ctlEditor_TypeChanged(DataLayerItem layer)
		{
			m_Dirty = true;

			ctlVisualPane.Invalidate();
			// Re-runs the selection handler so a layer whose type changed gets the editor that
			// matches its new type.
			ctlVisualPane_SelectedLayerChanged();
		}

		/// <summary>
		/// Refresh the stuff that has recently changed.
		/// </summary>
		public void LiveReportRefresh()
		{
			// Clears every cached bitmap so the next paint draws all layers from their current
			// data.
			foreach(DataLayerItem item in m_Project.Layers)
			{
				item.ClearBitmapCache();
			}

			ctlVisualPane.Invalidate();
		}


		private void model_OverlaysChanged()
		{
			m_Dirty = true;

			// Overlays are drawn into the layer bitmaps, so every cache is cleared before the
			// repaint.
			foreach(DataLayerItem item in m_Project.Layers)
			{
				item.ClearBitmapCache();
			}

			ctlVisualPane.Invalidate();
		}

		private void model_ColorChanged(string path, Color newColor)
		{
			// Colours are keyed by path relative to the project's data, so the map stays valid
			// when the project moves.
			path = m_Project.RelativeDataPath(path);

			m_Project.OverlayColors[path] = newColor;

			m_Dirty = true;
		}

		#region Popup Stuff

		/// <summary>
		/// Close any popups that might be open
		/// </summary>
		public void ClosePopup()
		{
			if(m_CurrentPopup != null)
			{
				// The field is cleared before the popup is hidden, so a re-entrant call finds
				// nothing to close.
				Control popping = m_CurrentPopup;
				m_CurrentPopup = null;

				popping.Visible = false;
			}
		}

		#endregion

		#region Toolbar Painting

		/// <summary>
		/// Draws a three-tone raised edge: light lines on the top and left, and dark and darker
		/// lines on the bottom and right.
		/// </summary>
		private void DrawBevel(Graphics g, int l, int t, int w, int h)
		{
			g.DrawLine(SystemPens.ControlLightLight, l, t, l+w, t);
			g.DrawLine(SystemPens.ControlLightLight, l, t, l, t+h);

			g.DrawLine(SystemPens.ControlDark, l+1, t+h-1, l+w, t+h-1);
			g.DrawLine(SystemPens.ControlDark, l+w-1, t+1, l+w-1, t+h);

			g.DrawLine(SystemPens.ControlDarkDark, l, t+h, l+w, t+h);
			g.DrawLine(SystemPens.ControlDarkDark, l+w, t, l+w, t+h);
		}

		/// <summary>
		/// Lays out one dropdown button: icon at (x+16, 2), label centred in a 64-pixel-wide box
		/// from y=36, and a small down arrow from x+52 to x+60 at y=14–20. It returns x+50+14 =
		/// x+64 as the next button's left edge, so x=88 gives 152.
		/// </summary>
		int DrawDropdown(Graphics g, Icon icon, string text, float x)
		{
			if(icon != null)
			{
				g.DrawIcon(icon, (int) x + 16, 2);
			}

			Rectangle r = new Rectangle((int) x, 36, 64, 48);
			StringFormat fmt = new StringFormat();
			fmt.Alignment = StringAlignment.Center;

			g.DrawString(text, dropdownFont, Brushes.DarkBlue, r, fmt);

			int arrowCenter = 50;

			PointF[] arrow = new PointF[3];
			arrow[0] = new PointF(x+arrowCenter+2, 14);
			arrow[1] = new PointF(x+arrowCenter+2+8, 14);
			arrow[2] = new PointF(x+arrowCenter+2+4, 14+6);

			g.FillPolygon(Brushes.Black, arrow);
			
			return (int) (x + arrowCenter + 14);
		}


		/// <summary>
		/// Same layout as DrawDropdown without the arrow, and it also returns x+64.
		/// </summary>
		int DrawIconButton(Graphics g, Icon icon, string text, float x)
		{
			float twidth = g.MeasureString(text, dropdownFont).Width;

			Rectangle r = new Rectangle((int) x, 36, 64, 48);
			StringFormat fmt = new StringFormat();
			fmt.Alignment = StringAlignment.Center;

			g.DrawIcon(icon, (int) x + 16, 2);
			g.DrawString(text, dropdownFont, Brushes.DarkBlue, r, fmt);

			return (int) (x + 64);
		}

		private void ctlMapToolbar_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			SolidBrush border = new SolidBrush(Color.FromArgb(155, 178, 209));

			// Draw the background
			Rectangle r = new Rectangle(0, 0, ctlMapToolbar.Width, ctlMapToolbar.Height);
			SolidBrush bg = new SolidBrush(Color.FromArgb(200, 217, 237));
			g.FillRectangle(bg, r);
			g.FillRectangle(border, 0, ctlMapToolbar.Height-1, ctlMapToolbar.Width, 1);
			bg.Dispose();
			border.Dispose();

			
			// Buttons start 8 pixels right of the zoom combo, converted from form to toolbar
			// coordinates. With the designer positions this is 360+56+8-336 = 88, and each
			// following edge is 64 pixels further on, so the mask button ends at 600.
			nPrimaryDropDownOffset = ctlZoom.Right + 8 - ctlMapToolbar.Left;

			nClassifiedDropDownOffset = DrawDropdown(g, primaryIcon, 
				"Primary Input Data", nPrimaryDropDownOffset);

			nCompositeOffset = DrawDropdown(g, classifiedIcon, 
				"Classified Data", nClassifiedDropDownOffset);

			// Each call returns the next button's left edge. The screen order is primary,
			// classified, composite, two-way, reclass, multi-way, overlay, mask, and
			// HitTestToolbar and the mouse handlers depend on these ranges.
			nTwoWayOffset = DrawIconButton(g, compositeIcon, "Composite", nCompositeOffset);

			nReclassOffset = DrawIconButton(g, twoWayIcon, "Two-way", nTwoWayOffset);

			nMultiWayOffset = DrawIconButton(g, reclassIcon, "Reclass", nReclassOffset);

			nOverlayDropDownOffset = DrawIconButton(g, multiWayIcon, "Multi-way", nMultiWayOffset);

			nMaskDropDownOffset = DrawDropdown(g, overlayIcon, "Overlay", nOverlayDropDownOffset);

			nEndMaskDropDownOffset = DrawDropdown(g, maskIcon, "Mask", nMaskDropDownOffset);
		}
		#endregion

		private string ProjectName
		{
			get
			{
				// Used in the caption and in the save prompt.
				if(m_CurrentProject == null)
				{
					return I18n.Text("(No Project)");
				}

				return Path.GetFileNameWithoutExtension(m_CurrentProject);
			}
		}

		private void ResetCaption()
		{
			// Add mask name
			String maskStr = null;

			// The mask name is taken from the popup when it has one, giving a caption such as
			// "Farm (Rivers) - Multi-criteria Analysis Shell".
			if(m_Mask != null)
				maskStr = m_Mask.CurrentMaskName;

			if(maskStr != null)
			{
				Text = I18n.Text("{0} ({1}) - Multi-criteria Analysis Shell", ProjectName, maskStr);
			}
			else
			{
				Text = I18n.Text("{0} - Multi-criteria Analysis Shell", ProjectName);
			}
		}

		/// <summary>
		/// Open and load a project file.
		/// </summary>
		private bool OpenFile(string path)
		{
			// Returns false without touching the open project when the file is missing or too new.
			// Otherwise it replaces the project, restores its masks and view, and returns true.
			if(!File.Exists(path))
			{
				MessageBox.Show(this, I18n.Text("Cannot find project file at {0}", path), 
					I18n.Text(Application.ProductName), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Checked before the current project is closed, so a refused file leaves the open
			// project untouched.
			if (!Project.IsCompatibleProjectFile(path))
			{
				MessageBox.Show(this, I18n.Text("The project was saved with a later version of MCAS-S", path), 
					I18n.Text(Application.ProductName), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			ClearContext();

			var progressDlg = new PRITAVIO.Dialogs.ProjectLoading();
			// Centred over the main window.
			progressDlg.Left = Left + (Width - progressDlg.Width) / 2;
			progressDlg.Top = Top + (Height - progressDlg.Height) / 2;
			progressDlg.Text = "Loading '" + Path.GetFileNameWithoutExtension(path) + "'";
			progressDlg.Show();
			// Update paints the dialog now, before the load blocks the UI thread.
			progressDlg.Update();

			try
			{
				if (m_Project != null)
				{
					m_Project.Close();
					m_Project = null;
				}

				// Stops m_Mask_MaskChanged from rebuilding the layers during the load.
				isLoading = true;

				m_Project = new Project(path);

				DismissSplash();

				// Load reports its progress through the dialog.
				m_Project.Load(progressDlg);

				List<DataLayerItem> layers = m_Project.Layers;

				m_CurrentProject = path;

				// do masks load stuff here!
				progressDlg.UpdateDisplay("Loading masks");
				DemandCreateMaskPopup();
				m_Mask.LoadProject(m_Project);

				// The mask mode is set before the saved masks are applied.
				DataLayerItem.SetCurrentMaskMode(m_Project.CurrentMaskMode);
				// The saved masks are applied through the same handler the popup uses. isLoading
				// suppresses its rebuild, and the m_Dirty flag it sets is cleared further down.
				m_Mask_MaskChanged(m_Project.CurrentMasks, m_Project.CurrentMaskIntersect);
				DataLayerItem.CheckMask();

				progressDlg.UpdateDisplay("Recalculating");

				// One rebuild after the masks are in place, in dependency order.
				RebuildLayers(layers);

				ctlVisualPane.Project = Project;
				ctlVisualPane.JustOpened();

				// Cleared after m_Mask_MaskChanged has run, because that handler marks the project
				// dirty.
				m_Dirty = false;
				ctlVisualPane.Invalidate();
				
				ctlVisualPane.ResetScrollers();
				ctlVisualPane.ZoomFactor = m_Project.ZoomFactor;
				// Only moves the combo box; m_NoUpdateZoom keeps its handler from resetting the
				// scrollers again.
				ChangeZoom(ctlVisualPane.ZoomFactor);
				ctlVisualPane.SetTopLeft(m_Project.PanLeft, m_Project.PanTop);

				// Copies back the values the pane accepted, so the project holds the view that is
				// actually shown.
				m_Project.ZoomFactor = ctlVisualPane.ZoomFactor;
				m_Project.PanLeft = ctlVisualPane.PanLeft;
				m_Project.PanTop = ctlVisualPane.PanTop;

				ResetCaption();

				Invalidate();

				// Creates the overlay popup or reloads it against the new data folder, then
				// selects the project's saved overlays.
				DemandCreateOverlay();

				if(m_Overlay != null)
				{
					m_Overlay.SetCurrentOverlays(m_Project.OverlaySet);
				}

				AddRecentProject(path);
			}
			finally
			{
				// Runs even when loading throws: the dialog closes and isLoading is cleared, and
				// the exception still reaches the caller.
				progressDlg.Close();
				isLoading = false;
			}

			return true;
		}

		public string ProjectFolder
		{
			get 
			{
				// With no project path this is null, since GetDirectoryName returns null for null.
				return Path.GetDirectoryName(m_CurrentProject);
			}
		}

		public Project Project
		{
			get { return m_Project; }
		}

		public ArrayList AvailableOverlays
		{
			get 
			{ 
				// Builds the overlay popup on first use so the list is available before the
				// overlay button has been clicked.
				DemandCreateOverlay();
				return m_Overlay.AllOverlayItems; 
			}
		}

		/// <summary>
		/// Return the masks that are currently chosen.
		/// </summary>	
		public List<MaskItem> CurrentMasks
		{
			// Without a project: an empty list, mask mode 0, and intersect reported as true.
			get { return (m_Project == null) ? new List<MaskItem>() : m_Project.CurrentMasks; }
		}

		public int CurrentMaskMode
		{
			get { return (m_Project == null) ? 0 : m_Project.CurrentMaskMode; }
		}

		public bool MaskIntersect
		{
			get { return m_Project == null || m_Project.CurrentMaskIntersect; }
		}

		private void OpenProject()
		{
			// Asks about unsaved changes before the file dialog is shown.
			if(!CanClose())
			{
				return;
			}

			OpenFileDialog o = new OpenFileDialog();
			o.Filter = "MCAS Project|*.mcas";

			if(DialogResult.OK == o.ShowDialog(this))
			{
				OpenFile(o.FileName);
			}
		}

		private void SaveFile(string projectFilePath)
		{
			// The view state is copied into the project so that reopening it restores the same
			// zoom and scroll position.
			m_Project.ZoomFactor = ctlVisualPane.ZoomFactor;
			m_Project.PanLeft = ctlVisualPane.PanLeft;
			m_Project.PanTop = ctlVisualPane.PanTop;

            List<string> overlaySet = null;

			if(m_Overlay != null)
			{
                // Stays null when the overlay popup has never been created.
                overlaySet = m_Overlay.OverlaySet;
			}

            // The recent list and the dirty flag change only when SaveAs reports success. CanClose
            // relies on this to abort a close after a failed save.
            if (m_Project.SaveAs(projectFilePath, overlaySet))
            {
                AddRecentProject(projectFilePath);
                m_Dirty = false;
            }
		}

		private bool SaveProject()
		{
			// Returns true whenever the dialog is accepted, whatever SaveFile did.
			SaveFileDialog s = new SaveFileDialog();
			s.Filter = "MCAS Project|*.mcas";

			if(DialogResult.OK == s.ShowDialog(this))
			{
				SaveFile(s.FileName);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Hittest our toolbar to locate which button was clicked
		/// </summary>
		private int HitTestToolbar(int x)
		{
			// Maps a toolbar x to a tooltip code over half-open ranges [left, right): 1 primary, 5
			// classified, 3 composite, 4 two-way, 8 reclass, 7 multi-way, 2 overlay, 6 mask, and 0
			// outside all buttons. With the painted edges above, x=100 gives 1 and x=590 gives 6.
			if(x >= nPrimaryDropDownOffset && x < nClassifiedDropDownOffset)
			{
				return 1;
			}
			else if(x >= nOverlayDropDownOffset && x < nMaskDropDownOffset)
			{
				return 2;
			}
			else if(x >= nCompositeOffset && x < nTwoWayOffset)
			{
				return 3;
			}
			else if(x >= nTwoWayOffset && x < nReclassOffset)
			{
				return 4;
			}
			else if(x >= nReclassOffset && x < nMultiWayOffset)
			{
				return 8;
			}
			else if(x >= nMultiWayOffset && x < nOverlayDropDownOffset)
			{
				return 7;
			}
			else if(x >= nClassifiedDropDownOffset && x < nCompositeOffset)
			{
				return 5;
			}
			else if(x >= nMaskDropDownOffset && x < nEndMaskDropDownOffset)
			{
				return 6;
			}

			return 0;
		}


		public string DataFolder
		{
			get { return (m_Project == null) ? null : m_Project.DataFolder; }
		}

		private void ctlMapToolbar_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int x = e.X;
			// One pixel less than the toolbar's height of 68, so popups start on its bottom row.
			int toolbarTop = 67;

			Capture = false;

			// Any open popup is hidden first, even when no project is open.
			ClosePopup();

			if(m_CurrentProject == null)
			{
				MessageBox.Show(this, I18n.Text("You need to open a project first"), 
					I18n.Text(Application.ProductName), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}


			// The classified range stops 4 pixels short of the composite button.
			if(x >= nClassifiedDropDownOffset && x < nCompositeOffset-4)
			{
				ClosePopup();
				
				if(m_Classified == null)
				{
					m_Classified = new ClassifiedPopup();
					Controls.Add(m_Classified);
				}

				m_Classified.Left = ctlMapToolbar.Left + nClassifiedDropDownOffset;
				m_Classified.Top = ctlMapToolbar.Top + toolbarTop;
				m_Classified.Reload(DataFolder);
				m_Classified.Visible = true;
				m_Classified.BringToFront();
				m_CurrentPopup = m_Classified;
			}
			else if(x >= nPrimaryDropDownOffset && x < nClassifiedDropDownOffset)
			{
				ClosePopup();

				if(m_Primary == null)
				{
					m_Primary = new PrimaryIndicatorPopup();
					Controls.Add(m_Primary);
					m_Primary.PopupCancelled += new PopupCancelEvent(ClosePopup);
				}

				// The primary popup is rebuilt from the project on each click.
				m_Primary.Reload(m_Project, false);
				m_Primary.Left = ctlMapToolbar.Left + nPrimaryDropDownOffset;
				m_Primary.Top = ctlMapToolbar.Top + toolbarTop;
				m_Primary.Visible = true;
				m_Primary.BringToFront();
				m_Primary.MakeActive();
				m_CurrentPopup = m_Primary;
			}
			else if(x >= nOverlayDropDownOffset && x < nMaskDropDownOffset)
			{
				ClosePopup();

				DemandCreateOverlay();
				
				// Overlay and mask popups are right-aligned to the right edge of their button; the
				// other two are left-aligned to their button.
				m_Overlay.Left = ctlMapToolbar.Left + nMaskDropDownOffset - m_Overlay.Width;
				m_Overlay.Top = ctlMapToolbar.Top + toolbarTop;
				m_Overlay.Visible = true;
				m_Overlay.BringToFront();
				m_Overlay.MakeActive();
				m_CurrentPopup = m_Overlay;
			}
			else if(x >= nMaskDropDownOffset && x < nEndMaskDropDownOffset)
			{
				ClosePopup();
				DemandCreateMaskPopup();
				m_Mask.Left = ctlMapToolbar.Left + nEndMaskDropDownOffset - m_Mask.Width;
				m_Mask.Top = ctlMapToolbar.Top + toolbarTop;
				m_Mask.Visible = true;
				m_Mask.BringToFront();
				m_CurrentPopup = m_Mask;
			}

			// A separate chain of tests: the drag buttons' ranges do not overlap the popup
			// buttons' ranges. DoDragDrop does not return until the drag ends.
			if(x >= nCompositeOffset && x < nTwoWayOffset)
			{
				// Only the composite factory is given the visual pane.
				DoDragDrop(new DragCombinerFactory(new CompositeFactory(this.ctlVisualPane)), DragDropEffects.Copy);
			}
			else if(x >= nTwoWayOffset && x < nReclassOffset)
			{
				DoDragDrop(new DragCombinerFactory(new TwoWayFactory()), DragDropEffects.Copy);
			}
			else if(x >= nReclassOffset && x < nMultiWayOffset)
			{
				DoDragDrop(new DragCombinerFactory(new ReclassFactory()), DragDropEffects.Copy);
			}
			else if(x >= nMultiWayOffset && x < nOverlayDropDownOffset)
			{
				DoDragDrop(new DragCombinerFactory(new MultiWayFactory()), DragDropEffects.Copy);
			}
		}

		private void menuFileNew_Click(object sender, System.EventArgs e)
		{
			// Asks about unsaved changes, and closes popups and the editor, before the dialog is
			// shown.
			if(!CanClose())
			{
				return;
			}

			ClearContext();

			NewProjectDlg dlog = new NewProjectDlg(I18n.Text("New Project"), m_CurrentProject);
			if(DialogResult.OK != dlog.ShowDialog())
			{
				return;
			}

            // Add the mcas extension.
			m_CurrentProject = Path.Combine(dlog.ProjectPath, dlog.ProjectName + ".mcas");
			if(m_Project != null)
			{
				// The old project is closed before the new one replaces it.
				m_Project.Close();
			}
			m_Project = new Project(m_CurrentProject);

			DismissSplash();

			ctlVisualPane.Invalidate();

			m_Dirty = false;

			DataLayerItem.SetCurrentMaskMode(0);
			// A new project starts with mask mode 0 and no mask data.
			DataLayerItem.SetCurrentMask(IntPtr.Zero, 0);
			DataLayerItem.CheckMask();

			
			DemandCreateMaskPopup();
			m_Mask.LoadProject(m_Project);
			DemandCreateOverlay();
			// The popups are loaded with the new project before the first save, so SaveFile picks
			// up their overlay set.
			m_Overlay.SetCurrentOverlays(m_Project.OverlaySet);

			// Saved at once so the file exists on disk and enters the recent list.
			SaveFile(m_CurrentProject);

			ctlVisualPane.Project = Project;
			ctlVisualPane.JustOpened();

			Invalidate();

			ResetCaption();
		}

		private void menuFileOpen_Click(object sender, System.EventArgs e)
		{
			OpenProject();
		}

		private void menuFileSave_Click(object sender, System.EventArgs e)
		{
			// Does nothing while no project is open.
			if(m_CurrentProject != null)
			{
				SaveFile(m_CurrentProject);
			}
		}

		/// <summary>
		/// Copies sourcePath into destPath recursively; note the argument order is the reverse of
		/// CopyFolder's. Identical paths, compared ordinally and case-sensitively, return at once.
		/// File.Copy does not overwrite here, so an existing file throws.
		/// </summary>
		private void CopyDirectory(string sourcePath, string destPath)
		{
			if(String.Compare(sourcePath, destPath) == 0)
			{
				return;
			}

			if(!Directory.Exists(destPath))
			{
				Directory.CreateDirectory(destPath);
			}

			foreach(string s in Directory.GetFiles(sourcePath))
			{
				string dest = Path.Combine(destPath, Path.GetFileName(s));
				File.Copy(s, dest);
			}

			foreach(string s in Directory.GetDirectories(sourcePath))
			{
				CopyDirectory(s, Path.Combine(destPath, Path.GetFileName(s)));
			}
		}

		private void CopyDataFiles(string sourceProject, string destProject)
		{
			// Only the project's "Data" subfolder is copied.
			CopyDirectory(Path.Combine(sourceProject, "Data"), Path.Combine(destProject, "Data"));
		}


		private void CopyRequiredDataFiles(string sourceProject, string destProject, List<string> requiredDataFiles)
		{
			foreach(string sourceDataFile in requiredDataFiles)
			{
				// Files outside the source project folder, matched by a case-insensitive prefix,
				// are skipped. Example: source "C:\P" and file "C:\P\Data\a.asc" leave
				// "\Data\a.asc", which is copied to destProject plus that tail.
				if (sourceDataFile.StartsWith(sourceProject, StringComparison.InvariantCultureIgnoreCase))
				{
					string localisedPath = sourceDataFile.Substring(sourceProject.Length);
					
					string destName = destProject + localisedPath;
					string destFolder = Path.GetDirectoryName(destName);

					if (!Directory.Exists(destFolder))
					{
						Directory.CreateDirectory(destFolder);
					}

					// Overwrites any existing file at the destination.
					File.Copy(sourceDataFile, destName, true);
				}
			}
		}

		private void menuFileSaveAs_Click(object sender, System.EventArgs e)
		{
			if(m_CurrentProject != null)
			{
				// The required-file list is read before the dialog, while the project still points
				// at the old location.
				List<string> requiredFiles = m_Project.RequiredDataFiles;

				SaveAsProjectDlg dlog = new SaveAsProjectDlg(m_CurrentProject);
				if(DialogResult.OK != dlog.ShowDialog())
				{
					return;
				}

				if(dlog.OnlyCopyRequired)
				{
					CopyRequiredDataFiles(Path.GetDirectoryName(m_CurrentProject), dlog.ProjectPath, requiredFiles);
				}
				else
				{
					CopyDataFiles(Path.GetDirectoryName(m_CurrentProject), dlog.ProjectPath);
				}

                // Add the mcas extension.
                m_CurrentProject = Path.Combine(dlog.ProjectPath, dlog.ProjectName + ".mcas");
				// The caption shows the new name before the save runs.
				ResetCaption();
				SaveFile(m_CurrentProject);

				// Reopens the project from its new location so that the loaded project matches the
				// copied files.
				OpenFile(m_CurrentProject);
			}
		}

		private void ctlMapToolbar_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Tooltips are set only when the pointer moves onto a different button, not on every
			// move.
			int cursor = HitTestToolbar(e.X);

			if(cursor != m_CurrentToolTip)
			{
				m_CurrentToolTip = cursor;

				if(cursor == 0)
				{
					// Outside all buttons, every tooltip is removed.
					m_Tip.RemoveAll();
				}
				else if(cursor == 1)
				{
					// Primary
					m_Tip.SetToolTip(ctlMapToolbar, I18n.Text("Allocate selected Primary Input Data into ranked classes or values"));
				}
				else if(cursor == 2)
				{
					// Vector overlay
					m_Tip.SetToolTip(ctlMapToolbar, I18n.Text("Vector datasets available for overlay"));
				}
				else if(cursor == 3)
				{
					// Combiner
					m_Tip.SetToolTip(ctlMapToolbar, I18n.Text("Combination of selected classified data grids with re-classification in up to 10 classes"));
				}
				else if(cursor == 4)
				{
					// TwoWay
					m_Tip.SetToolTip(ctlMapToolbar, I18n.Text("Spatial association of two selected classified data grids"));
				}
				else if(cursor == 5)
				{
					// Already classified
					m_Tip.SetToolTip(ctlMapToolbar, I18n.Text("Previously classified exported data"));
				}
				else if(cursor == 6)
				{
					// Mask
					m_Tip.SetToolTip(ctlMapToolbar, I18n.Text("Select masks to be used for the analysis"));
				}
				else if(cursor == 7)
				{
					// Multiway
					m_Tip.SetToolTip(ctlMapToolbar, I18n.Text("Spatial association of more than two selected classified grids"));
				}
				else if(cursor == 8)
				{
					// Reclass
					m_Tip.SetToolTip(ctlMapToolbar, I18n.Text("Reclassify a grid"));
				}
			}
		}

		private void menuFileExit_Click(object sender, System.EventArgs e)
		{
			// Application.Exit raises the closing events of open forms, so VisualModel_Closing
			// still prompts here.
			Application.Exit();
		}

		/// <summary>
		/// Prompts only for a dirty open project. Yes saves and continues, or returns false to
		/// abort when the save fails; No discards and continues, and Cancel returns false to abort.
		/// </summary>
		private bool CanClose()
		{
			if(m_Dirty && m_CurrentProject != null)
			{
				DialogResult dlog = MessageBox.Show(this, 
					I18n.Text("The project in {0} has changed.\r\n\r\nDo you want to save the changes?", ProjectName),
					I18n.Text(Application.ProductName), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

				if(dlog == DialogResult.Yes)
				{
					SaveFile(m_CurrentProject);
					// SaveFile clears m_Dirty only when the save succeeded.
					return !m_Dirty;
				}
				else if(dlog == DialogResult.No)
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		private void VisualModel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(!CanClose())
			{
				// Cancelling the close keeps the window open with the project unchanged.
				e.Cancel = true;
			}

            SaveWindowPosition();
		}

		private void ctlZoom_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!m_NoUpdateZoom)
			{
				// Maps the combo index to a power of two around 100%. Index 0 gives 2^-3 = 0.125
				// (listed as "12%"), and index 6 gives 8.
				float zoom = (float) Math.Pow(2.0, (ctlZoom.SelectedIndex - 3));
				ctlVisualPane.ZoomFactor = zoom;
				ctlVisualPane.ResetScrollers();
			}
		}

		internal void ChangeZoom(float newZoom)
		{
			// Inverse of the mapping above, rounded to the nearest power of two: 0.25 gives 3 +
			// (-2) = 1, and 0.3 also gives 1. A zoom outside 0.125–8 yields an index outside 0–6,
			// which SelectedIndex rejects with ArgumentOutOfRangeException.
			int i = 3 + (int) (Math.Round(Math.Log(newZoom, 2)));

			m_NoUpdateZoom = true;
			ctlZoom.SelectedIndex = i;
			m_NoUpdateZoom = false;
		}

		#region Recent Projects

		/// <summary>
		/// Reads RecentProject1 to RecentProject4 in order and skips missing or empty values.
		/// </summary>
		private ArrayList GetRecentProjects(RegistryKey subkey)
		{
			ArrayList files = new ArrayList();

			if(subkey != null)
			{
				for(int i = 1; i <= 4; i ++)
				{
					string project = subkey.GetValue("RecentProject" + i.ToString()) as string;

					if(project != null && project.Length > 0)
					{
						files.Add(project);
					}
				}
			}

			return files;
		}

		private void SetupRecentProjects()
		{
			ArrayList projects;
			// Recent projects live under a separate per-user subkey; CreateSubKey makes it if it
			// is missing.
			using(RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\FENDABEX\\MCAS"))
			{
				projects = GetRecentProjects(key);
			}

            if (projects.Count > 0)
            {
                // The "&1 " prefix gives the item a keyboard mnemonic and is exactly 3 characters,
                // which OpenRecentProject strips.
                menuFileRecentProject1.Text = "&1 " + projects[0];
                menuFileRecentProject1.Visible = true;
            }
            else
            {
                menuFileRecentProject1.Visible = false;
            }

            if (projects.Count > 1)
            {
                menuFileRecentProject2.Text = "&2 " + projects[1];
                menuFileRecentProject2.Visible = true;
            }
            else
            {
                menuFileRecentProject2.Visible = false;
            }

            if (projects.Count > 2)
            {
                menuFileRecentProject3.Text = "&3 " + projects[2];
                menuFileRecentProject3.Visible = true;
            }
            else
            {
                menuFileRecentProject3.Visible = false;
            }

            if (projects.Count > 3)
            {
                menuFileRecentProject4.Text = "&4 " + projects[3];
                menuFileRecentProject4.Visible = true;
            }
            else
            {
                menuFileRecentProject4.Visible = false;
            }
		}

		private void AddRecentProject(string path)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\FENDABEX\\MCAS");
			if(key == null)
			{
				return;
			}

			ArrayList projects = GetRecentProjects(key);

			// Moves an existing entry to the front rather than listing it twice. Example: [a, b,
			// c, d] plus c gives [c, a, b, d]; a new path e gives [e, a, b, c].
			projects.Remove(path);
			projects.Insert(0, path);

			// Keeps at most four entries, dropping the oldest ones.
			while(projects.Count > 4)
			{
				projects.RemoveAt(4);
			}

			// Once an entry is added the list never gets shorter, so every slot from a previous
			// write is overwritten.
			for(int i = 0; i < projects.Count; i ++)
			{
				key.SetValue("RecentProject" + (i+1).ToString(), projects[i]);
			}

			key.Close();
		}

		private void VisualModel_MenuStart(object sender, System.EventArgs e)
		{
			// The recent items are rebuilt each time the File menu opens, so they reflect saves
			// made in the meantime.
			SetupRecentProjects();
		}

		private void OpenRecentProject(MenuItem item)
		{
			if(!CanClose())
			{
				return;
			}

			// Drops the 3-character "&n " prefix to get the stored path.
			OpenFile(item.Text.Substring(3));
		}

		private void menuFileRecentProject1_Click(object sender, System.EventArgs e)
		{
			// All four recent-project items share this handler, and the clicked item arrives as
			// sender.
			OpenRecentProject(sender as MenuItem);
		}

		#endregion

		private void ctlZoom_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Returns keyboard focus to the pane once a zoom has been chosen.
			ctlVisualPane.Focus();
		}

		private void menuFilePageSetup_Click(object sender, System.EventArgs e)
		{
			ctlVisualPane.DoPageSetup();
		}
        
		private void menuItem15_Click_1(object sender, System.EventArgs e)
		{
			AboutDlg dlog = new AboutDlg();
			dlog.ShowDialog();
		}

		private void menuFilePrint_Click(object sender, System.EventArgs e)
		{
			ctlVisualPane.DoProjectPrint();
		}

        public static readonly string WebsiteURL = "http://www.mcas-tool.example/multi-criteria-analysis";

		/// <summary>
		/// Display a help file in the help directory using your default viewer.
		/// </summary>
		public static void ShowHelpFile(string helpFile)
		{
			// Help files sit in a "Help" folder beside the executable.
			string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Help", helpFile);

			try
			{
				OpenWithDesktop(path);
			}
			catch(Exception)
			{
				// Any failure to launch is reported in a box owned by MainWnd.
				MessageBox.Show(MainWnd, "An error occurred while launching the help file.", 
                    Application.ProductName, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Opens a file or URL in the desktop's program for it; on Unix through xdg-open, as Mono's
		/// shell execute does not reach it.
		/// </summary>
		public static void OpenWithDesktop(string path)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				System.Diagnostics.Process.Start("xdg-open", "\"" + path + "\"");
			else
				System.Diagnostics.Process.Start(path);
		}

		private void VisualModel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}

		private void menuHelpUserGuide_Click(object sender, System.EventArgs e)
		{
			ShowHelpFile("index.html");
		}

        private void menuHelpWebsite_Click(object sender, EventArgs e)
        {
            try
            {
                // Failures to open the website are ignored.
                OpenWithDesktop(VisualModel.WebsiteURL);
            }
            catch { }
        }

		private void menuHelpPartners_Click(object sender, System.EventArgs e)
		{
			ShowHelpFile(Path.Combine("partners", "partners.html"));
		}

		private void menuEditViewer_Click(object sender, System.EventArgs e)
		{
			// Builds a new palette only after the previous one has been closed.
			if(m_Floater == null)
			{
				// Set up a multiway viewer palette
				m_Floater = new MultiWayFloat();
				AddOwnedForm(m_Floater);
				m_Floater.Visible = true;
			}
		}
		
		/// <summary>
		/// Stores the chosen masks and combines them into a single LayerMask. With no masks, the
		/// current mask is cleared.
		/// </summary>
		private void m_Mask_MaskChanged(List<MaskItem> masks, bool intersect)
		{
			m_Dirty = true;
			m_Project.CurrentMasks = masks;
			m_Project.CurrentMaskIntersect = intersect;

			if (masks.Count == 0)
			{
				DataLayerItem.ClearMask();
			}
			else
			{
				LayerMask result = null;

				// In intersect mode, masks on the same data are first unioned, and the groups are
				// then intersected.
				if(m_Project.CurrentMaskIntersect)
				{
					ArrayList masksToIntersect = new ArrayList();
					
					foreach (MaskItem maskToProcess in masks)
					{
						// MaskData pointers are collected without duplicates, so each data source
						// forms one group. Example: (P,1), (P,2), (Q,5) gives the groups P and Q.
						if (!masksToIntersect.Contains(maskToProcess.MaskData))
						{
							masksToIntersect.Add(maskToProcess.MaskData);
						}
					}

					foreach (IntPtr dataToProcess in masksToIntersect)
					{
						LayerMask subresult = null;

						foreach (MaskItem maskToProcess in masks)
						{
							if (maskToProcess.MaskData == dataToProcess)
							{
								if (subresult == null)
								{
									subresult = new LayerMask(maskToProcess.MaskData, maskToProcess.MaskIndex);
								}
								else
								{
									// Within a group, the indices are unioned: (P,1) ∪ (P,2).
									subresult.UnionMask(maskToProcess.MaskData, maskToProcess.MaskIndex);
								}
							}
						}

						if (result == null)
						{
							result = subresult;
						}
						else
						{
							// The groups are intersected, giving (P1 ∪ P2) ∩ Q5 in the example
							// above.
							result.IntersectMask(subresult);
						}
					}
				}
				else
				{
					// Without intersect mode, every chosen mask is unioned into one result.
					foreach (MaskItem maskToProcess in masks)
					{
						if (result == null)
						{
							result = new LayerMask(maskToProcess.MaskData, maskToProcess.MaskIndex);
						}
						else
						{
							result.UnionMask(maskToProcess.MaskData, maskToProcess.MaskIndex);
						}
					}
				}

				// Installs the combined mask for all layers to use.
				result.SetMask();
			}

			DataLayerItem.CheckMask();

			// During OpenFile the rebuild and repaint are left to the loader.
			if(!isLoading)
			{
				RebuildLayers(m_Project.Layers);
				ctlVisualPane.Invalidate();
				ResetCaption();
			}
		}

		private void Mask_MaskModeChanged(int newMaskMode)
		{
			// Unlike a mask change, a mode change always rebuilds every layer, because nothing
			// calls it during a load.
			m_Dirty = true;
			m_Project.CurrentMaskMode = newMaskMode;
			DataLayerItem.SetCurrentMaskMode(newMaskMode);
			RebuildLayers(m_Project.Layers);
			ctlVisualPane.Invalidate();

		}

		private void menuFileExport_Click(object sender, System.EventArgs e)
		{

			if (m_CurrentProject == null)
			{
				MessageBox.Show(this, "You must have a project open", 
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The export dialog gets its own Project object built from the current project path,
			// not the open m_Project.
			Project model = new Project(m_CurrentProject);
			ExportDataSetDlg dlgExportData = new ExportDataSetDlg(model);
			dlgExportData.ShowDialog(this);
		}

		private void menuItem15_Click(object sender, EventArgs e)
		{

		}

		public void ShowLiveReport(DataLayerItem layer, string regionPath, bool bCellCount, DataLayerItem resolutionLayer)
		{
			// The report window is made once, owned by this window, and reused on later calls.
			if(m_LiveReport == null)
			{
				m_LiveReport = new LiveReport(m_Project);
				m_LiveReport.Owner = this;
			}

			// Shown first: a new window scales its controls when first shown, and would scale the
			// grid's header buttons that Reload makes away from their columns.
			m_LiveReport.Show();

			// Reload runs after Show, for the reason given in the comment above.
			m_LiveReport.Reload(layer, regionPath, bCellCount, resolutionLayer);

			// A minimised report is restored before it is activated, so it becomes visible.
			if(m_LiveReport.WindowState == FormWindowState.Minimized)
			{
				m_LiveReport.WindowState = FormWindowState.Normal;
			}

			m_LiveReport.Activate();
		}

		public void LiveReportClosed()
		{
			m_LiveReport = null;
		}

		private void menuItem17_Click(object sender, EventArgs e)
		{
			Disclaimer dlg = new Disclaimer();
			dlg.ShowDialog(this);
		}

		private void infoPanel_Paint(object sender, PaintEventArgs e)
		{
			// Draws a one-pixel line down the panel's right edge, starting at the toolbar's bottom
			// row, so it continues the toolbar's border.
			e.Graphics.FillRectangle(border, infoPanel.Width - 1, ctlMapToolbar.Height-1, 1, infoPanel.Height - ctlMapToolbar.Height + 1);
		}

		internal void UpdateExpanded()
		{
			// Expanded mode hides the toolbar, the side panel and the zoom combo, so the pane can
			// take the whole window.
			ctlMapToolbar.Visible = !ctlVisualPane.Expanded;
			infoPanel.Visible = !ctlVisualPane.Expanded;
			ctlZoom.Visible = !ctlVisualPane.Expanded;

			if (ctlVisualPane.Expanded)
			{ 
				ctlVisualPane.Left = 0;
				ctlVisualPane.Top = 0;
			}
			else
			{
				ctlVisualPane.Left = infoPanel.Width;
				ctlVisualPane.Top = ctlMapToolbar.Height;
			} 
			
			// The pane fills all the client area right of and below its new top-left corner.
			ctlVisualPane.Width = ClientRectangle.Width - ctlVisualPane.Left;
			ctlVisualPane.Height = ClientRectangle.Height - ctlVisualPane.Top;
		}

	}
}



#pragma warning restore 1591 // Public method disregarded
