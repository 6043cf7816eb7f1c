using System;
using System.Drawing;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// Thrown when a captured item requires post-processing.
    /// </summary>
    public class RequestPostProcessException : Exception
    {
        public RequestPostProcessException()
        {
        }
        public RequestPostProcessException(string message, int errorCode) : base(message ?? "Post-process required")
        {
            HResult = errorCode;
        }
        public RequestPostProcessException(string message, Exception innerException) : base(message ?? "Post-process required", innerException)
        {
        }
        /// <summary>Gets or sets the item to post-process.</summary>
        public CaptureItem CaptureItem
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Requests post-processing of the element at a screen point.
    /// </summary>
    public class RequestPostProcessFromPointException : RequestPostProcessException
    {
        public RequestPostProcessFromPointException(Point ptScreen)
        {
            Point = ptScreen;
        }
        /// <summary>Gets the point in screen coordinate.</summary>
        public Point Point
        {
            get;
            private set;
        }
    }
}
