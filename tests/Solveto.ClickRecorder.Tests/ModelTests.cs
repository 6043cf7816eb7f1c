using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Solveto.ClickRecorder;
using Xunit;

namespace Solveto.ClickRecorder.Tests
{
    /// <summary>
    /// A captured window stand-in: a target with a screen image of one colour, as HwndTargetInfo holds after capture.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ColorImageTarget : TargetInfo
    {
        [DataMember] private Rectangle _Bounds;
        [DataMember] private ScreenImage _Image;

        public ColorImageTarget(Rectangle bounds, Color color)
        {
            _Bounds = bounds;
            var bmp = new Bitmap(bounds.Width, bounds.Height);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(color);
            _Image = new ScreenImage(bmp, bounds.Location);
        }

        public override Rectangle Bounds { get { return _Bounds; } }
        public override ScreenImage ScreenImage { get { return _Image; } }

        public override bool DisposeScreenImage()
        {
            if (_Image == null)
                return false;
            _Image.Dispose();
            _Image = null;
            return true;
        }
    }

    /// <summary>Builds documents of recorded items through the model's own classes.</summary>
    internal static class ModelFactory
    {
        public static readonly Rectangle WindowBounds = new Rectangle(100, 50, 40, 30);

        public static AccessibleInfo Element(string name, AccessibleRole role, Rectangle bounds)
        {
            return new AccessibleInfo { Name = name, Role = role, Bounds = bounds, Hwnd = new IntPtr(0x1234) };
        }

        /// <summary>A click on a push button inside a captured window (the image has the given colour).</summary>
        public static CaptureMouseItem Click(string name, Color color, CaptureItemType type = CaptureItemType.MouseClick, int button = 0, Keys modifiers = Keys.None)
        {
            var item = new CaptureMouseItem(type, button, modifiers);
            item.Targets.Add(MsaaTargetInfo.FromAccessible(null, Element(name, AccessibleRole.PushButton, new Rectangle(110, 60, 10, 8))));
            item.Targets.Add(MsaaTargetInfo.FromAccessible(null, Element("Panel", AccessibleRole.Pane, new Rectangle(105, 55, 30, 20))));
            if (color != Color.Empty)
                item.Targets.Add(new ColorImageTarget(WindowBounds, color));
            item.MouseLocation = new Point(115, 64);
            return item;
        }

        public static string TempPath(string name)
        {
            return Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N") + "-" + name);
        }

        public static string[] PartNames(string path)
        {
            using (var pkg = Package.Open(path, FileMode.Open, FileAccess.Read))
                return pkg.GetParts().Select(p => p.Uri.ToString()).OrderBy(s => s).ToArray();
        }

        public static Color CenterColor(CaptureItem item)
        {
            using (var img = (Bitmap)item.CreateImage(Color.Empty, CaptureItem.RenderOptions.Print))
                return img.GetPixel(img.Width / 2, img.Height / 2);
        }
    }

    /// <summary>File > Save / Save As / Open: the package the document is saved to and read from.</summary>
    [Collection("UI")]
    public class DocumentFileTests
    {
        [Fact]
        public void SavedDocumentOpensAgainEqual()
        {
            var path = ModelFactory.TempPath("doc.crd");
            var doc = new UICaptureDocument();
            var ok = ModelFactory.Click("OK", Color.Red);
            var cancel = ModelFactory.Click("Cancel", Color.Blue);
            var apply = ModelFactory.Click("Apply", Color.Lime);
            var deleted = ModelFactory.Click("Deleted", Color.Black);
            doc.Add(ok); doc.Add(cancel); doc.Add(deleted); doc.Add(apply);
            cancel.UserText = "Press the cancel button";
            ok.Checked = true; apply.Checked = true;
            deleted.Delete();
            var expected = doc.Select(i => i.Text + "|" + i.Checked + "|" + i.UserText).ToArray();

            doc.Save(path, null);
            doc.Dispose();
            using (var loaded = (UICaptureDocument)CaptureDocument.Load(path))
            {
                Assert.Equal(expected, loaded.Select(i => i.Text + "|" + i.Checked + "|" + i.UserText).ToArray());
                Assert.Equal(new[] { "Click [OK] button.", "Press the cancel button", "Click [Apply] button." }, loaded.Select(i => i.Text).ToArray());
                var items = loaded.ToArray();
                Assert.Same(items[1], items[0].Next);
                Assert.Same(items[1], items[2].Previous);
                Assert.Same(loaded, items[2].Document);
                Assert.Equal(Color.Red.ToArgb(), ModelFactory.CenterColor(items[0]).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), ModelFactory.CenterColor(items[1]).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), ModelFactory.CenterColor(items[2]).ToArgb());
            }
        }

        [Fact]
        public void DeletingUnusedImagesRemovesTheirPartsOnSave()
        {
            var path = ModelFactory.TempPath("unused.crd");
            var doc = new UICaptureDocument();
            var kept = ModelFactory.Click("Kept", Color.Red);
            kept.Checked = true;
            doc.Add(kept); doc.Add(ModelFactory.Click("Unused", Color.Blue));
            doc.Save(path, null);
            doc.Dispose();
            Assert.Equal(new[] { "/1.png", "/2.png", "/document.bin", "/document.xml" }, ModelFactory.PartNames(path));

            using (var opened = CaptureDocument.Load(path))
            {
                opened.DeleteUnusedImages();
                Assert.Equal(new[] { true, false }, opened.Select(i => i.HasImage).ToArray());
                opened.Save(path, null);
            }

            Assert.Equal(new[] { "/1.png", "/document.bin", "/document.xml" }, ModelFactory.PartNames(path));
            using (var loaded = CaptureDocument.Load(path))
            {
                Assert.Equal(new[] { true, false }, loaded.Select(i => i.HasImage).ToArray());
                Assert.Equal(Color.Red.ToArgb(), ModelFactory.CenterColor(loaded.First()).ToArgb());
            }
        }

        [Fact]
        public void SaveAsAnotherFileKeepsTheImagesOfTheOpenedFile()
        {
            var path1 = ModelFactory.TempPath("first.crd");
            var path2 = ModelFactory.TempPath("second.crd");
            var doc = new UICaptureDocument();
            doc.Add(ModelFactory.Click("OK", Color.Red));
            doc.Save(path1, null);
            doc.Dispose();

            using (var opened = (UICaptureDocument)CaptureDocument.Load(path1))
            {
                opened.Add(ModelFactory.Click("New", Color.Blue));
                opened.Save(path2, null);
                Assert.Equal(new Uri(path2), opened.Uri);
            }
            using (var loaded = CaptureDocument.Load(path2))
            {
                Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, loaded.Select(i => ModelFactory.CenterColor(i).ToArgb()).ToArray());
            }
        }

        [Fact]
        public void SwappedOutImagesComeBackFromTheTempStorageAndAreSaved()
        {
            var path = ModelFactory.TempPath("swap.crd");
            var doc = new UICaptureDocument();
            var item = ModelFactory.Click("OK", Color.Red);
            doc.Add(item);
            Assert.True(item.SwapOutImages());
            var image = item.ScreenImages.Single();
            Assert.Same(TempImageStorage.GetDefaultTempImageStorage(), image.Storage);
            Assert.Equal(Color.Red.ToArgb(), ModelFactory.CenterColor(item).ToArgb());

            doc.Save(path, null);
            Assert.NotSame(TempImageStorage.GetDefaultTempImageStorage(), image.Storage);
            doc.Dispose();
            using (var loaded = CaptureDocument.Load(path))
                Assert.Equal(Color.Red.ToArgb(), ModelFactory.CenterColor(loaded.First()).ToArgb());
        }

        [Fact]
        public void SavedDocumentHoldsTheItemsAsXmlToo()
        {
            var path = ModelFactory.TempPath("xml.crd");
            var doc = new UICaptureDocument();
            var item = ModelFactory.Click("OK", Color.Empty);
            item.UserText = "Hello xml";
            doc.Add(item);
            doc.Save(path, null);
            doc.Dispose();
            using (var pkg = Package.Open(path, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(pkg.GetPart(new Uri("/document.xml", UriKind.Relative)).GetStream()))
            {
                var xml = reader.ReadToEnd();
                Assert.Contains("CaptureMouseItem", xml);
                Assert.Contains("Hello xml", xml);
                Assert.Contains("<AccessibleInfo", xml);
            }
        }

        [Fact]
        public void OpeningRefusesADocumentPartHoldingOtherTypes()
        {
            var path = ModelFactory.TempPath("other.crd");
            using (var pkg = Package.Open(path, FileMode.Create))
            using (var stm = pkg.CreatePart(new Uri("/document.bin", UriKind.Relative), "application/octet-stream").GetStream())
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stm, new System.Collections.ArrayList { "text" });
            Assert.Throws<SerializationException>(() => CaptureDocument.Load(path));
        }
    }

    /// <summary>Edit commands: delete, delete image, delete unused items/images, check, revert text, and the tree.</summary>
    [Collection("UI")]
    public class DocumentEditTests
    {
        [Fact]
        public void DeleteUnlinksTheItemAndRemovesItsNode()
        {
            using (var tv = new TreeView())
            using (var doc = new UICaptureDocument())
            {
                doc.TreeView = tv;
                var a = ModelFactory.Click("A", Color.Red);
                var b = ModelFactory.Click("B", Color.Red);
                var c = ModelFactory.Click("C", Color.Red);
                doc.Add(a); doc.Add(b); doc.Add(c);
                Assert.Equal(3, tv.Nodes.Count);

                b.Remove();            // the main window's Delete: remove, select the next, then delete
                b.Delete();
                Assert.Same(c, a.Next);
                Assert.Same(a, c.Previous);
                Assert.Null(b.List);
                Assert.Equal(new[] { "Click [A] button.", "Click [C] button." }, tv.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            }
        }

        [Fact]
        public void InsertedItemsTakeTheirPlaceInListAndTree()
        {
            using (var tv = new TreeView())
            using (var doc = new UICaptureDocument())
            {
                var a = ModelFactory.Click("A", Color.Empty);
                var c = ModelFactory.Click("C", Color.Empty);
                doc.Add(a); doc.Add(c);
                doc.TreeView = tv;
                var b = ModelFactory.Click("B", Color.Empty);
                c.InsertBeforeSelf(b);
                var d = ModelFactory.Click("D", Color.Empty);
                c.InsertAfterSelf(d);
                Assert.Equal(new[] { a, b, c, d }, doc.ToArray());
                Assert.Same(c, b.Next);
                Assert.Equal(new[] { "Click [A] button.", "Click [B] button.", "Click [C] button.", "Click [D] button." },
                    tv.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            }
        }

        [Fact]
        public void CheckAndRevertTextShowInTheTree()
        {
            using (var tv = new TreeView())
            using (var doc = new UICaptureDocument())
            {
                doc.TreeView = tv;
                var item = ModelFactory.Click("OK", Color.Red);
                doc.Add(item);
                item.Checked = true;
                Assert.True(item.TreeNode.Checked);

                item.UserText = "My own words";
                item.RefreshTreeNode();
                Assert.Equal("My own words", tv.Nodes[0].Text);
                item.UserText = null;   // Revert text
                item.RefreshTreeNode();
                Assert.Equal("Click [OK] button.", tv.Nodes[0].Text);
                Assert.Equal(2, tv.Nodes[0].ImageIndex);
            }
        }

        [Fact]
        public void DeleteImageLeavesTheItem()
        {
            using (var doc = new UICaptureDocument())
            {
                var item = ModelFactory.Click("OK", Color.Red);
                doc.Add(item);
                Assert.True(item.DeleteImages());
                Assert.False(item.HasImage);
                Assert.Null(item.CreateImage(Color.Empty, CaptureItem.RenderOptions.None));
                Assert.Single(doc);
            }
        }

        [Fact]
        public void DeleteUnusedItemsKeepsCheckedItemsAndGroupsWithCheckedChildren()
        {
            using (var doc = new UICaptureDocument())
            {
                var kept = ModelFactory.Click("Kept", Color.Red);
                kept.Checked = true;
                var dropped = ModelFactory.Click("Dropped", Color.Red);
                var group = new CaptureGroupItem(CaptureItemType.MouseClickGroup);
                var child = ModelFactory.Click("Child", Color.Red, CaptureItemType.MouseDown);
                group.ChildItems.Add(child);
                child.Checked = true;
                var emptyGroup = new CaptureGroupItem(CaptureItemType.MouseClickGroup);
                emptyGroup.ChildItems.Add(ModelFactory.Click("Other", Color.Red, CaptureItemType.MouseDown));
                doc.Add(kept); doc.Add(dropped); doc.Add(group); doc.Add(emptyGroup);

                doc.DeleteUnusedItems();

                Assert.Equal(new CaptureItem[] { kept, group }, doc.ToArray());
                Assert.Null(dropped.List);
                Assert.Same(child, group.PrimaryChild);
                Assert.Equal("Click [Child] button.", group.Text);
            }
        }

        [Fact]
        public void DeleteUnusedImagesKeepsTheImageAnItemIsDrawnOver()
        {
            using (var doc = new UICaptureDocument())
            {
                var under = ModelFactory.Click("Under", Color.Red);
                var over = ModelFactory.Click("Over", Color.Empty);
                over.Checked = true;
                over.SetCompositionItemsCount(CaptureItemCompositionFlags.Items, 1);
                var alone = ModelFactory.Click("Alone", Color.Blue);
                doc.Add(alone); doc.Add(under); doc.Add(over);

                doc.DeleteUnusedImages();

                Assert.False(alone.HasImage);
                Assert.True(under.HasImage);
                Assert.Equal(Color.Red.ToArgb(), ModelFactory.CenterColor(over).ToArgb());
                over.SetCompositionItemsCount(CaptureItemCompositionFlags.All, 0);
                Assert.Equal(CaptureItemCompositionFlags.None, over.CompositionFlags);
            }
        }

        [Fact]
        public void DisposingTheDocumentDisposesItsItems()
        {
            var doc = new UICaptureDocument();
            var a = ModelFactory.Click("A", Color.Red);
            doc.Add(a);
            doc.Dispose();
            Assert.Empty(doc);
            Assert.Null(a.List);
            Assert.Empty(a.Targets);
        }

        [Fact]
        public void ChildItemsOfALastChildStayInsideIt()
        {
            var outer = new CaptureGroupItem(CaptureItemType.MouseClickGroup);
            var inner = new CaptureGroupItem(CaptureItemType.MouseDragGroup);
            var up = ModelFactory.Click("Up", Color.Empty, CaptureItemType.MouseUp);
            var later = ModelFactory.Click("Later", Color.Empty, CaptureItemType.MouseDown);
            inner.ChildItems.Add(up);
            outer.ChildItems.Add(inner);
            using (var doc = new UICaptureDocument { outer, later })
            {
                Assert.Equal(new CaptureItem[] { up }, inner.ChildItemsRecursive.ToArray());
                Assert.Equal(new CaptureItem[] { up }, up.SelfAndChildItemsRecursive.ToArray());
                Assert.Empty(up.ChildItemsRecursive);
                Assert.Null(inner.FindFirstChildItemRecursive(CaptureItemType.MouseDown));
            }
        }
    }

    /// <summary>The item texts generated from the captured targets (TextSettings with its resources).</summary>
    [Collection("UI")]
    public class ItemTextTests
    {
        [Fact]
        public void MouseItemsNameTheirTargetAndButton()
        {
            Assert.Equal("Click [OK] button.", ModelFactory.Click("OK", Color.Empty).Text);
            Assert.Equal("Right-click [OK] button.", ModelFactory.Click("OK", Color.Empty, CaptureItemType.MouseClick, 1).Text);
            Assert.Equal("Ctrl+Double-click [OK] button.", ModelFactory.Click("OK", Color.Empty, CaptureItemType.MouseDoubleClick, 0, Keys.Control).Text);
            Assert.Equal("Hold down the left button on [OK] button.", ModelFactory.Click("OK", Color.Empty, CaptureItemType.MouseDown).Text);
            Assert.Equal("Press PRINT SCREEN.", new CaptureKeyItem(Keys.Snapshot).Text);
        }

        [Fact]
        public void ClickInsideAGroupingNamesTheGroup()
        {
            var item = new CaptureMouseItem(CaptureItemType.MouseClick, 0, Keys.None);
            item.Targets.Add(MsaaTargetInfo.FromAccessible(null, ModelFactory.Element("Bold", AccessibleRole.CheckButton, new Rectangle(10, 10, 5, 5))));
            item.Targets.Add(MsaaTargetInfo.FromAccessible(null, ModelFactory.Element("Font", AccessibleRole.Grouping, new Rectangle(5, 5, 50, 50))));
            item.Targets.First().AccessibleInfo.RoleText = "check box";
            Assert.Equal("In [Font] group: Click [Bold] check box.", item.Text);
        }

        [Fact]
        public void DragToAnItemWithoutTargetNamesAnUnknownTarget()
        {
            var drag = new CaptureGroupItem(CaptureItemType.MouseDragGroup);
            drag.ChildItems.Add(new CaptureMouseItem(CaptureItemType.MouseUp, 0, Keys.None));
            Assert.Equal("Drag to [" + TextSettings.UnknownTargetName + "].", drag.Text);
        }
    }

    /// <summary>Image editing on a target item: user clip area, highlight and extend/shrink of the target.</summary>
    [Collection("UI")]
    public class ItemImageTests
    {
        [Fact]
        public void ClipAreaCropsThePrintedImageOnly()
        {
            var item = ModelFactory.Click("OK", Color.Red);
            item.ClipBounds = new Rectangle(110, 60, 10, 5);
            Assert.True(item.HasClip);
            using (var img = item.CreateImage(Color.Empty, CaptureItem.RenderOptions.Print))
                Assert.Equal(new Size(10, 5), img.Size);
            using (var img = item.CreateImage(Color.Empty, CaptureItem.RenderOptions.Editor))
                Assert.Equal(ModelFactory.WindowBounds.Size, img.Size);
            item.ClearClip();
            Assert.False(item.HasClip);
            item.Dispose();
        }

        [Fact]
        public void ExtendAndShrinkMoveTheHighlightAlongTheTargets()
        {
            var item = ModelFactory.Click("OK", Color.Blue);
            Assert.Equal("OK", item.HilightTarget.Name);
            Assert.True(item.ExtendControl(false, true, true));
            Assert.Equal("OK", item.HilightTarget.Name);
            Assert.True(item.ExtendControl(false, true, false));
            Assert.Equal("Panel", item.HilightTarget.Name);
            Assert.True(item.ExtendControl(false, false, false));
            Assert.Equal("OK", item.HilightTarget.Name);
            Assert.False(item.ExtendControl(false, false, false));

            item.HilightControl = true;
            using (var img = (Bitmap)item.CreateImage(Color.Empty, CaptureItem.RenderOptions.Print))
                Assert.Equal(Color.Red.ToArgb(), img.GetPixel(110 - 100, 60 - 50).ToArgb());
            item.Dispose();
        }

        [Fact]
        public void GrabHandlesOnTheRightAndBottomEdgesOfTheClipArea()
        {
            var clip = new Rectangle(100, 100, 50, 40);
            // inside the bounds shrunk by GrabHandle.InflateExclude (x 103..146, y 103..136) there is no handle
            Assert.Equal(Solveto.Drawing.GrabHandle.Right, Solveto.Drawing.GrabHandle.GetGrabHandle(clip, new Point(147, 120)));
            Assert.Equal(Solveto.Drawing.GrabHandle.Left, Solveto.Drawing.GrabHandle.GetGrabHandle(clip, new Point(102, 120)));
            Assert.Equal(Solveto.Drawing.GrabHandle.Bottom, Solveto.Drawing.GrabHandle.GetGrabHandle(clip, new Point(120, 137)));
            Assert.Equal(Solveto.Drawing.GrabHandle.Top, Solveto.Drawing.GrabHandle.GetGrabHandle(clip, new Point(120, 102)));
            Assert.Equal(Solveto.Drawing.GrabHandle.RightBottom, Solveto.Drawing.GrabHandle.GetGrabHandle(clip, new Point(147, 137)));
        }
    }
}
