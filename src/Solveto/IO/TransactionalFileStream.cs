/*
 * Writes a file through a temporary sibling and replaces the target only on commit. The
 * constructor creates the target's folder and opens the temp file, every Stream member forwards to
 * that temp stream, Commit moves the temp file over the target, and Rollback deletes it. Close
 * chooses between Commit and Rollback based on AutoCommit, so unless AutoCommit is set or Commit
 * was called first, whatever was written is discarded. Both Commit and Rollback end by clearing
 * the temp stream; after that, later calls to either do nothing and every Stream member throws
 * ObjectDisposedException. The #define turns on the DEBUG symbol for this file alone.
 */
#define DEBUG

namespace Solveto.IO {
    using System;
    using System.IO;


    /// <summary>
    /// Provides file/stream transaction/rollback.
    /// </summary>
    /// <remarks>
    /// This class derives from Stream because that is the most common way to write XML files; however, closing the output Stream before 
    /// the actual file stream will cause the original file to be truncated.
    /// </remarks>
    public class TransactionalFileStream : Stream {
        /// <summary>
        /// The open temp-file stream; it becomes null once Commit or Rollback has run, which serves
        /// as the closed state.
        /// </summary>
        private FileStream stm;
        private readonly FileInfo _FileInfo;
        private bool _AutoCommit;

        public TransactionalFileStream(FileInfo file)
            : this(file, false) {
        }

        public TransactionalFileStream(FileInfo file, bool autoCommit) {
            if (file == null) {
                throw new ArgumentNullException("file");
            }

            this._FileInfo = file;
            this._AutoCommit = autoCommit;

            // .tmp is appended to the whole name, so C:\Data\app.xml gives C:\Data\app.xml.tmp,
            // and a target that itself ends in .tmp is never its own temp file.
            string tmpPath = TemporaryFilePath;
            Logging.Verbose("TransactionalFileStream.ctor({0}) tmp={1}", file.FullName, tmpPath);

            // The temp file sits beside the target, so that folder must exist before FileStream
            // opens it; an existing folder is left as it is.
            Directory.CreateDirectory(this._FileInfo.DirectoryName);

            // FileMode.Create truncates any leftover temp file, and FileShare.None keeps other
            // openers out while writing.
            this.stm = new FileStream(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        public override bool CanRead {
            get { return this.BaseStreamOrThrow.CanRead; }
        }

        public override bool CanSeek {
            get { return this.BaseStreamOrThrow.CanSeek; }
        }

        public override bool CanWrite {
            get { return this.BaseStreamOrThrow.CanWrite; }
        }

        public override long Length {
            get { return this.BaseStreamOrThrow.Length; }
        }

        public override long Position {
            get { return this.BaseStreamOrThrow.Position; }

            set { this.BaseStreamOrThrow.Position = value; }
        }

        public override void Flush() {
            this.BaseStreamOrThrow.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin) {
            return this.BaseStreamOrThrow.Seek(offset, origin);
        }

        public override void SetLength(long value) {
            this.BaseStreamOrThrow.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count) {
            return this.BaseStreamOrThrow.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count) {
            this.BaseStreamOrThrow.Write(buffer, offset, count);
        }

        /// <summary>
        /// Shared guard behind every forwarded Stream member.
        /// </summary>
        private FileStream BaseStreamOrThrow {
            get {
                if (this.stm == null) {
                    throw new System.ObjectDisposedException("Stream");
                }
                return this.stm;
            }
        }

        /// <summary>
        /// Reports the target path, not the temp file that is actually being written.
        /// </summary>
        public string Name {
            get {
                return this._FileInfo.FullName;
            }
        }

        private string TemporaryFilePath {
            get {
                return this._FileInfo.FullName + ".tmp";
            }
        }

        /// <summary>
        /// Clears the destination so the File.Move in Commit can succeed, because File.Move does
        /// not overwrite an existing file.
        /// </summary>
        private void DeleteTarget() {
            FileInfo target = this._FileInfo;
            if (target.Exists) {
                target.Delete();
            }
        }

        public bool AutoCommit {
            get { return this._AutoCommit; }

            set { this._AutoCommit = value; }
        }

        public override void Close() {
            Logging.Verbose("TransactionalFileStream.Close({0}): AutoCommit={1}", this._FileInfo.FullName, this._AutoCommit);

            // A second Close finds stm null, so whichever of Commit or Rollback runs returns at
            // once.
            if (this._AutoCommit) {
                this.Commit();
            } else {
                this.Rollback();
            }
            base.Close();
        }

        /// <summary>
        /// Commits the current state of the serialized file.
        /// </summary>
        public void Commit() {
            if (this.stm == null) {
                return;
            }

            string tmpPath = this.stm.Name;
            FileInfo target = this._FileInfo;
            Logging.Verbose("TransactionalFileStream.Commit({0}) tmp={1}", target.FullName, tmpPath);

            // The temp file is closed before it is moved, because it is still held open with
            // FileShare.None. stm is cleared first, so if the delete or the move throws, the
            // exception reaches the caller and a later Close does not try again.
            this.stm.Close();
            this.stm = null;

            this.DeleteTarget();

            File.Move(tmpPath, target.FullName);
            // Refresh updates the cached FileInfo so that Exists and Length describe the newly
            // moved file.
            target.Refresh();
        }

        /// <summary>
        /// Discards the temporary file, leaving the original intact.
        /// </summary>
        public void Rollback() {
            if (this.stm == null) {
                return;
            }
            string tmpFile = this.stm.Name;
            Logging.Verbose("TransactionalFileStream.Rollback({0}) tmp={1}", this._FileInfo.FullName, tmpFile);
            // Failures to close or delete are logged through Logging.Fail and swallowed, so
            // Rollback, and therefore Close, keeps going; stm is cleared either way.
            try {
                this.stm.Close();
            } catch (Exception E) {
                Logging.Fail(E, "TransactionalFileStream.Rollback: close failure ignored");
            }
            this.stm = null;
            try {
                File.Delete(tmpFile);
            } catch (Exception E) {
                Logging.Fail(E, "TransactionalFileStream.Rollback: could not delete tmp file {0}", tmpFile);
            }
        }
    }

}
