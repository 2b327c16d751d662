/*
 * Finds image resources by trying a fixed list of pack URI folders, remembers the first URI that
 * resolves for each lowercased filename, and loads it as a GDI+ Image, a WPF BitmapImage, a tree
 * icon with overlays or a transparent station texture material. Command icons are taken from
 * registered command bar buttons instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using Application = System.Windows.Application;

namespace SafeMove2AddIn.Images
{
	internal static class ImageHelper
	{
		/// <summary>
		/// The folders are tried in this order, so an image in this add-in's own Images folder is
		/// used before one with the same name among the host's command images.
		/// </summary>
		private static string[] paths = new string[] {
			"pack://application:,,,/SafeMove2AddIn;component/Images/",
			"pack://application:,,,/RobotStudio;component/CommandImages/",
		};

		public static Image GetCommandImage(string commandId)
		{
			var cmd = CommandBarButton.FromID(commandId);
			if (cmd == null)
				throw new ArgumentException("Command id does not exist: " + commandId);

			return cmd.Image;
		}

		public static Image LoadImage(string filename)
		{
			var uri = GetResourceUri(filename);
			var stream = Application.GetResourceStream(uri).Stream;
			return Image.FromStream(stream);
		}

		public static BitmapImage LoadWPFImage(string filename)
		{
			var uri = GetResourceUri(filename);
			return new BitmapImage(uri);
		}

		private static Dictionary<string,Uri> filenameToUriDict = new Dictionary<string, Uri>();
		/// <summary>
		/// Opening and then disposing the stream is how a folder is tested; any exception moves on
		/// to the next folder. The cache key is lowercased but the URI keeps the caller's casing,
		/// so later requests that differ only in case reuse the first URI found.
		/// </summary>
		private static Uri GetResourceUri(string filename)
		{
			var lfilename = filename.ToLower();
			if (filenameToUriDict.ContainsKey(lfilename))
				return filenameToUriDict[lfilename];

			foreach (var path in paths)
			{
				try
				{
					var uri = new Uri(path + filename);
					Application.GetResourceStream(uri).Stream.Dispose();
					filenameToUriDict.Add(lfilename, uri);
					return uri;
				}
				catch (Exception)
				{

				}
			}

			throw new ArgumentException("Cannot find the resource named " + filename);
		}

		public static ImageSource LoadWPFImage(string filename, TreeImageOverlay overlayFlags)
		{
			return TreeImageHelper.AddOverlay(LoadWPFImage(filename), overlayFlags);
		}

		public static ABB.Robotics.RobotStudio.Stations.Material LoadTransparentTexture(string filename)
		{
			var mat = new ABB.Robotics.RobotStudio.Stations.Material(new ABB.Robotics.RobotStudio.Stations.Texture(new Bitmap(LoadImage(filename))));
			mat.TextureLuminosity = 1f;
			mat.BlendMode = ABB.Robotics.RobotStudio.Stations.BlendMode.TextureBlendMappingWithAlpha;
			return mat;
		}
	}
}
