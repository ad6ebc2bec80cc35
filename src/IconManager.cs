/*
 * Builds and owns one WinForms ImageList and maps hierarchy items to indexes in it. The list
 * combines a native image list from the base project system, an optional root icon and a strip of
 * package images. The constructor adds these in that order and records where each part begins.
 * GetIconIndex reads those offsets, so it gives package indexes only when the package strip was
 * loaded. GetImageList turns a native image list handle into a managed ImageList,
 * GetIconFromResourceDllAsync loads a single 16x16 icon from package resources, and Dispose
 * releases the list.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;

namespace Microsoft.VisualStudio.Silverlight {
    internal class IconManager : IDisposable {
        private ImageList _imageList;
        public ImageList ImageList {
            get { return _imageList; }
        }
        /// <summary>
        /// Index of the root icon in the list, or -1 when no root icon was given; GetIconIndex
        /// returns it unchanged for the root item.
        /// </summary>
        private int _rootIconIndex = -1;
        /// <summary>
        /// Index where the package strip begins, or -1 while it is not loaded, which keeps
        /// GetIconIndex from offering package images.
        /// </summary>
        private int _offsetIntoPkgImages = -1;
        private int _baseImageListCount;

        public IconManager(SLProject project, object baseImageListHandle, Icon rootIcon) {
          // Checked first because the work below blocks through JoinableTaskFactory.Run and uses
          // shell services and native handles.
          ThreadHelper.ThrowIfNotOnUIThread(".ctor");

          var pkgGuid = typeof(SLPackage).GUID;
          // This code is executed on UIThread via ThreadHelper.JoinableTaskFactory.Run().
          ThreadHelper.JoinableTaskFactory.Run(
            async () => {
              await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

              // Get one from the base project system
              _imageList = GetImageList(baseImageListHandle);
              // Pixels of this color in the images are drawn as transparent.
              _imageList.TransparentColor = Color.FromArgb(255, 0, 255);

              _baseImageListCount = _imageList.Images.Count;

              // Add the dynamic image if any
              if (rootIcon != null) {
                _imageList.Images.Add(rootIcon);
                // The root icon goes right after the base images; for example, with 20 base images
                // it gets index 20.
                _rootIconIndex = _baseImageListCount;
              }

              // Load the image off of the package
              IVsResourceManager rm = await project.GetServiceAsync<IVsResourceManager, SVsResourceManager>();
              // If the resource manager or the UI library is unavailable, the list keeps only the
              // base and root images and _offsetIntoPkgImages stays -1.
              if (rm == null)
                return;

              IVsShell shell = await project.GetServiceAsync<IVsShell>();
              IntPtr hDll;
              shell.LoadUILibrary(ref pkgGuid, 0, out hDll);

              if (hDll == IntPtr.Zero)
                return;

              IntPtr hImageList = NativeMethods.LoadImage(hDll, "IDB_IMAGELIST", 0, 0, 0, 0x2000 /* LR_CREATEDIBSECTION */);
              if (hImageList != IntPtr.Zero) {
                Bitmap bitmap = System.Drawing.Image.FromHbitmap(hImageList);

                // AddStrip cuts the bitmap into images of the list's size and appends them after
                // the existing ones.
                _imageList.Images.AddStrip(bitmap);

                // Package images follow the root icon when there is one. With 20 base images they
                // start at 21 with a root icon and at 20 without one.
                if (_rootIconIndex != -1) {
                  _offsetIntoPkgImages = _rootIconIndex + 1;
                } else {
                  _offsetIntoPkgImages = _baseImageListCount;
                }

                // free the image now that we are done.
                NativeMethods.DeleteObject(hImageList);
              }
            });
        }

        /// <summary>
        /// Converts a native image list handle into a 16x16, 24-bit ImageList. The handle must be
        /// passed as a boxed long, because unboxing any other type throws. Returns null when the
        /// native list has no images.
        /// </summary>
        public static ImageList GetImageList(object imageListAsPointer) {
            ImageList il = null;
            IntPtr imageListHandle = new IntPtr((long)imageListAsPointer);
            System.Runtime.InteropServices.HandleRef imageListRef = new System.Runtime.InteropServices.HandleRef(null, imageListHandle);
            int iconCount = NativeMethods.ImageList_GetImageCount(imageListRef);
            if (iconCount > 0) {
                // All icons are drawn side by side into one strip, 16 pixels per icon. For
                // example, 5 icons give an 80x16 bitmap, which AddStrip then cuts back into five
                // 16x16 images.
                Bitmap bmp = new Bitmap((16 * iconCount), 16);
                using (Graphics g = Graphics.FromImage(bmp)) {
                    IntPtr hdc = IntPtr.Zero;
                    try {
                        hdc = g.GetHdc();
                        System.Runtime.InteropServices.HandleRef hdcRef = new System.Runtime.InteropServices.HandleRef(null, hdc);
                        for (int i = 0; i < iconCount; ++i) {
                            NativeMethods.ImageList_Draw(imageListRef, i, hdcRef, (16 * i), 0, 0);
                        }
                    } finally {
                        // The device context is released even if a draw throws, so the Graphics
                        // object is not left holding it.
                        if (g != null && hdc != IntPtr.Zero) {
                            g.ReleaseHdc(hdc);
                        }
                    }
                }

                if (il == null) {
                    il = new ImageList();
                    il.ImageSize = new Size(16, 16);
                    il.ColorDepth = ColorDepth.Depth24Bit;
                }
                il.Images.AddStrip(bmp);
            }
            return il;
        }

        public void Dispose() {
            if (_imageList != null) {
                _imageList.Dispose();
                // Cleared so that a second Dispose does nothing; the ImageList property returns
                // null afterwards.
                _imageList = null;
            }
        }

        /// <summary>
        /// Maps a hierarchy item to an index in ImageList. Items that are not project members get
        /// -1, and other items with no image here get the NotFound value.
        /// </summary>
        public int GetIconIndex(IVsHierarchy hier, uint itemid, bool openIndex) {
          ThreadHelper.ThrowIfNotOnUIThread("GetIconIndex");
          ImageListIndex myIndex = ImageListIndex.NotFound;

          // Return our image if this is the root node
          if (itemid == VSConstants.VSITEMID_ROOT) {
            // This is -1 when no root icon was given.
            return _rootIconIndex;
          }

          // See if it's one of our images
          if (_offsetIntoPkgImages != -1) {
            VsHierarchyItem hierItem = new VsHierarchyItem(itemid, hier);

            if (!hierItem.IsMemberItem) {
              return -1;
            }

            // Only file extensions are matched, ignoring case; folders and other extensions keep
            // NotFound.
            if (hierItem.IsFile) {
              string extension = Path.GetExtension(hierItem.Name);
              if (string.Compare(extension, ".xap", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.XapFile;
              } else if (string.Compare(extension, ".master", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.MasterPage;
              } else if (string.Compare(extension, ".ashx", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.HttpHandler;
              } else if (string.Compare(extension, ".browser", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.BrowserFile;
              } else if (string.Compare(extension, ".sitemap", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.SiteMap;
              } else if (string.Compare(extension, ".skin", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.ThemeFile;
              } else if (string.Compare(extension, ".ClientConfig", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.ConfigurationFile;
              } else if (string.Compare(extension, ".cshtml", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.CSHtml;
              } else if (string.Compare(extension, ".vbhtml", StringComparison.OrdinalIgnoreCase) == 0) {
                myIndex = ImageListIndex.VBHtml;
              }
            }
          }

          if (myIndex != ImageListIndex.NotFound) {
            // Enum values count from the start of the package strip, so adding the offset turns
            // them into list indexes. For example, a value of 3 with an offset of 21 gives 24.
            myIndex += _offsetIntoPkgImages;
          }

          return (int)myIndex;
        }

        /// <summary>
        /// Loads a 16x16 icon by resource id through the shell resource manager on the main thread.
        /// Returns null when the service is missing, no icon handle comes back, or any exception is
        /// thrown.
        /// </summary>
        public static async Task<Icon> GetIconFromResourceDllAsync(Guid pkgGuid, string resid) {
          await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
          try {
            IVsResourceManager rm = await SLUtil.GetServiceAsync<IVsResourceManager, SVsResourceManager>();
            if (rm == null)
              return null;

            IntPtr icon = IntPtr.Zero;
            var hr = rm.LoadResourceIcon(ref pkgGuid, 0, resid, 16, 16, out icon);
            if (icon != IntPtr.Zero) {
              return Icon.FromHandle(icon);
            }
            return null;
          } catch {
            return null;
          }
        }
    }
}
