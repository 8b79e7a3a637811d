/*
 * Shows rows from an XML string in a details-mode list view with a small image list for row icons.
 * ReadXML suspends redrawing around ParseXML, which clears the items and turns each "table"
 * element into one row: its first child element becomes the item text and later children become
 * subitems. Columns are named after the children of the first table ever parsed, and the firstPass
 * field keeps them for later reloads. The selection handler stores the selected index in
 * selectedItem, and ParseXML selects that index again after each reload.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;

namespace myListView
{
    [ToolboxBitmap(typeof(ListView))]
    public class myListView : System.Windows.Forms.ListView
    {
        #region properties
        /// <summary>
        /// Window message codes sent through SendMessage; WM_SETREDRAW with wparam 0 stops
        /// repainting and 1 resumes it.
        /// </summary>
        const int WM_SETREDRAW = 0x000B;
        const int WM_USER = 0x0400;
        /// <summary>
        /// Offsets from WM_USER, for example 0x0400 + 59 = 0x043B.
        /// </summary>
        const int EM_GETEVENTMASK = (WM_USER + 59);
        const int EM_SETEVENTMASK = (WM_USER + 69);
        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr handle, int messg, int wparam, int
        lparam);
        #endregion

        #region Field Definition

        private System.Windows.Forms.ImageList imageList1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set false at the first closing table tag, so columns are created once for the control's
        /// lifetime; later XML with different fields reuses the first layout.
        /// </summary>
        bool firstPass = true;
        /// <summary>
        /// -1 means no row is selected.
        /// </summary>
        private int selectedItem = -1;
        #endregion

        #region Standard Construction/Destruction

        public myListView() : base()
        {
            InitializeComponent();

            // eliminating redraw and flicker
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);

        }

        public int GetSelectedItem()
        {
            return selectedItem;
        }

        /// <summary>
        /// The finally block restores the saved mask and turns redraw back on even if ParseXML
        /// throws, so the control is not left frozen.
        /// </summary>
        public void ReadXML(string xml)
        {
            int origMask = 0;

            try
            {
                // adding performane storing stuffs
                SendMessage(this.Handle, WM_SETREDRAW, 0, 0);
                origMask = myListView.SendMessage(this.Handle, EM_GETEVENTMASK, 0, 0);

                ParseXML(xml);
            }
            finally
            {
                // adding performane storing stuffs
                myListView.SendMessage(this.Handle, EM_SETEVENTMASK, 0, origMask);
                SendMessage(this.Handle, WM_SETREDRAW, 1, 0);
            }

        }

        /// <summary>
        /// Can be called directly, but then the control repaints as each item is added.
        /// </summary>
        public void ParseXML(string xml)
        {
            ListViewItem row = null;
            bool firstElement = true;

            // Removes rows but keeps columns, which matches firstPass reusing the first column
            // set.
            Items.Clear();
            // The text is read as text, so no byte encoding has to match its declaration.
            XmlTextReader rd = new XmlTextReader(new StringReader(xml));
            // With no resolver, the reader does not fetch any external DTD or entity that the text
            // refers to.
            rd.XmlResolver = null;
            while (rd.Read())
            {
                if (rd.NodeType == XmlNodeType.Element)
                {
                    switch (rd.Name)
                    {
                        case "table":
                            {
                                 firstElement = true;
                                 // Consumes the table's content up to its end tag, so every child
                                 // element is added to the same row.
                                 while (rd.Read())
                                {

                                    if(rd.NodeType ==  XmlNodeType.EndElement && rd.Name == "table")
                                    {
                                         if (firstPass) firstPass = !firstPass;
                                        break;
                                    }
                                    // Only elements are fields; whitespace between them is not.
                                    if (rd.NodeType != XmlNodeType.Element)
                                        continue;
                                    // On the first pass each child adds a 100-pixel right-aligned
                                    // column, and hidden ones are set to width 0. Column indices
                                    // therefore match subitem indices.
                                    if(firstPass)
                                      if (rd.GetAttribute("show") == "1")
                                        Columns.Add(rd.Name, 100, HorizontalAlignment.Right);
                                      else
                                      {
                                          ColumnHeader col;
                                          col=Columns.Add(rd.Name, 100, HorizontalAlignment.Right);
                                          Columns[col.Index].Width=0;
                                      }


                                    // Both branches add the row, and a hidden first field only
                                    // collapses column 0.
                                    if (firstElement)
                                      if (rd.GetAttribute("show") == "1")
                                      {
                                          firstElement = false;
                                          row = Items.Add(rd.ReadString());
                                      }
                                      else
                                      {
                                          firstElement = false;
                                          row = Items.Add(rd.ReadString());
                                          Columns[0].Width=0;
                                      }
                                    else
                                      if (rd.GetAttribute("show") == "1")
                                    {
                                        firstElement = false;
                                        row.SubItems.Add(rd.ReadString());
                                    }
                                    else if (rd.Name == "Health")
                                        // Health also fills its own hidden column, so later values
                                        // keep their columns' indices.
                                        row.ImageIndex = int.Parse(row.SubItems.Add(rd.ReadString()).Text) - 1;
                                    else
                                    {
                                        // For example, <table><Name
                                        // show="1">A</Name><Health>2</Health><Id>7</Id></table>
                                        // gives row "A", subitem "2" with ImageIndex 1, and
                                        // subitem "7" in zero-width column 2. Health text that is
                                        // not an integer makes int.Parse throw out of ParseXML.
                                        firstElement = false;
                                        ListViewItem.ListViewSubItem sbItem=row.SubItems.Add(rd.ReadString());
                                        Columns[row.SubItems.IndexOf(sbItem)].Width=0;
                                    }
                                }
                            }
                            break;

                    }
                }
            }

            // selectedItem is kept across reloads, so after Items.Clear it reselects the same
            // position; a reload with fewer rows than that index leaves no row selected.
            if (selectedItem >= Items.Count)
                selectedItem = -1;
            if (selectedItem != -1)
                Items[selectedItem].Selected = true;
        }

        /// <summary>
        /// Encodes the string as ISO-8859-1 bytes in a MemoryStream.
        /// </summary>
        public Stream GetStream(string xml)
        {
            // write a string to a stream
            Stream outStream = new MemoryStream();
            StreamWriter sw = new StreamWriter(outStream, Encoding.GetEncoding("ISO-8859-1"));

            sw.Write(xml);
            // The writer is flushed rather than disposed, because disposing it would also close
            // the returned stream.
            sw.Flush();

            // Rewinds the stream so a reader starts at the first byte.
            outStream.Position = 0;

            return outStream;
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // The container owns imageList1, so the image list is disposed with it.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region VisualStudio.NET Create window base code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager corRes = new System.Resources.ResourceManager(typeof(myListView));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(17, 17);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(corRes.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FullRowSelect = true;
            this.GridLines = true;
            this.SmallImageList = this.imageList1;
            this.View = System.Windows.Forms.View.Details;
            this.SelectedIndexChanged += new System.EventHandler(this.myListView_SelectedIndexChanged);

        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Draws a one-pixel black rectangle around the clip rectangle. When only part of the
        /// control is invalidated, the rectangle outlines that part instead of the control's edge.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Call the OnPaintBackground method of the base class.
            base.OnPaintBackground(pevent);
            int borderWidth = 1;

            Color borderColor = Color.Black;

            Pen pen = new Pen(borderColor, borderWidth);
            pevent.Graphics.DrawRectangle(pen, pevent.ClipRectangle);

            pen.Dispose();
        }

        #endregion

        #region Event Handling

        private void myListView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Indexing an empty SelectedIndices throws when the selection is cleared, and the
                // catch records that as -1.
                selectedItem = this.SelectedIndices[0];
            }
            catch
            {
                selectedItem = -1;
            }
        }
        #endregion
    }

}
