/*
 * Hooks the DragEnter, DragOver and DragDrop events of whichever control is assigned to
 * TargetControl and routes all three into ProcessData. A dropped file list is turned into FileInfo
 * objects and raised through DragDropFiles, marked as a preview for enter and over but not for the
 * drop itself. The effect chosen by the subscriber becomes the drag effect. URL data is read and
 * logged, and it never changes the effect.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
	/// <summary>
	/// ドラッグドロップを処理するコンポーネントです。
	/// </summary>
	public partial class DragDropHandler : Component
	{
		private Control _TargetControl;

		/// <summary>
		/// インスタンスを構築します。
		/// </summary>
		public DragDropHandler()
		{
			InitializeComponent();
		}

		/// <summary>
		/// コンテナを指定してインスタンスを構築します。
		/// </summary>
		public DragDropHandler(IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// ドラッグドロップを適用するコントロールです。
		/// </summary>
		public Control TargetControl
		{
			get { return _TargetControl; }
			set
			{
				var oldValue = _TargetControl;
				// Reassigning the same control returns early, skipping a needless unsubscribe and
				// resubscribe.
				if (oldValue == value)
					return;

				// Detaching from the old control before storing the new one keeps at most one
				// control subscribed; assigning null, as the designer Dispose does, only detaches.
				AddHandlers(oldValue, true);
				_TargetControl = value;
				AddHandlers(value, false);
			}
		}

		/// <summary>
		/// TargetControlが設定されたりクリアされたりするたびに、イベントを設定または解除します。
		/// </summary>
		private void AddHandlers(Control c, bool remove)
		{
			if (c == null)
				return;

			if (remove)
			{
				c.DragEnter -= OnDragEnter;
				c.DragOver -= OnDragOver;
				c.DragDrop -= OnDragDrop;
			}
			else
			{
				c.DragEnter += OnDragEnter;
				c.DragOver += OnDragOver;
				c.DragDrop += OnDragDrop;
			}
		}

		/// <summary>
		/// ドラッグを始めたときのイベントハンドラです。
		/// </summary>
		private void OnDragEnter(object sender, DragEventArgs drgevent)
		{
			ProcessData(sender, drgevent, true);
		}

		private void OnDragOver(object sender, DragEventArgs drgevent)
		{
			ProcessData(sender, drgevent, true);
		}

		private void OnDragDrop(object sender, DragEventArgs drgevent)
		{
			ProcessData(sender, drgevent, false);
		}

		/// <summary>
		/// ドロップされたデータを処理するメソッドです。
		/// </summary>
		private void ProcessData(object sender, DragEventArgs e, bool isPreview)
		{
			IDataObject data = e.Data;
			// Starting at None refuses the drag unless a subscriber accepts it below.
			e.Effect = DragDropEffects.None;

			Logging.Verbose("Format=" + string.Join(", ", data.GetFormats(false)));

			//プロパティから各DataObject値を取得する。
			object droppedData = data.GetData(DataFormats.FileDrop);
			if (droppedData != null)
			{
				// A FileDrop value that is not a string array, or an empty array, is logged as a
				// failure and the effect stays None.
				var files = droppedData as string[];
				if (files != null && files.Length > 0)
				{
					// With no subscriber, no FileInfo array is built.
					if (DragDropFiles != null)
					{
						var fileInfos = new FileInfo[files.Length];
						for (int i=0; i<files.Length; i++)
						{
							Logging.Verbose("File[{0}]={1}", i, files[i]);
							fileInfos[i] = new FileInfo(files[i]);
						}
						var args = new DragDropEventArgs<FileInfo[]>(e, fileInfos, isPreview);
						DragDropFiles(sender, args);
						// The method returns only when the subscriber accepts; a None result falls
						// through to the URL check below.
						if(args.Effect != DragDropEffects.None) {
							e.Effect = args.Effect;
							return;
						}
					}
				}
				else
					Logging.Fail("Unknown type {0}", droppedData);
			}

			// The UniformResourceLocator format arrives as a stream of URL text in the system ANSI
			// code page, hence Encoding.Default; trailing NULs and whitespace are trimmed.
			droppedData = data.GetData("UniformResourceLocator");
			if(droppedData != null) {
				var stream = droppedData as Stream;
				if (stream != null)
				{
					string url;
					using (StreamReader s = new StreamReader(stream, Encoding.Default)) {
						url = s.ReadToEnd().Trim(new char[] { '\0', ' ', '\r', '\n' });
					}
					Logging.Verbose("Url={0}", url);
				}
				else
					Logging.Fail("Unknown type {0}", droppedData);
			}
		}

		/// <summary>
		/// ファイルがドロップされたときのイベントです。
		/// </summary>
		public event EventHandler<DragDropEventArgs<FileInfo[]>> DragDropFiles;
	}
}
