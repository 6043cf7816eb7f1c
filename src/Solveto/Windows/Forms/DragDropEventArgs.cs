/*
 * Carries an existing drag event's data, key state, position and effects, together with a typed
 * payload and a preview flag.
 */
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
    public class DragDropEventArgs<T> : DragEventArgs
    {
        private readonly T _FormattedData;
        private readonly bool _IsPreview;

        /// <summary>
        /// Effect is copied, so setting Effect on this object does not change it on e.
        /// </summary>
        public DragDropEventArgs(DragEventArgs e, T data, bool isPreview)
            : base(e.Data, e.KeyState, e.X, e.Y, e.AllowedEffect, e.Effect)
        {
            this._FormattedData = data;
            this._IsPreview = isPreview;
        }
        public T FormattedData { get { return _FormattedData; } }
        public bool IsPreview { get { return _IsPreview; } }
    }
}
