using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// A <see cref="CaptureDocument"/> shown in a <see cref="System.Windows.Forms.TreeView"/>.
    /// </summary>
    [Serializable]
    public class UICaptureDocument : CaptureDocument
    {
        [NonSerialized]
        TreeView _TreeView;

        public UICaptureDocument()
        {
        }

        public UICaptureDocument(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets or sets the tree showing the items; setting it fills the tree.
        /// </summary>
        public TreeView TreeView
        {
            get { return _TreeView; }
            set
            {
                if (ReferenceEquals(_TreeView, value))
                    return;
                _TreeView = value;
                OnUIContainerChanged(EventArgs.Empty);
            }
        }

        protected override TreeNodeCollection UIContainer
        {
            get
            {
                var tv = _TreeView;
                return tv != null ? tv.Nodes : null;
            }
        }
    }
}
