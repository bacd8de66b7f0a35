using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace VelroRio.Control
{
	/// <summary>
	/// Reads the manifest:
	/// &lt;Update version="9.2"&gt;
	///   &lt;Category name="Office" info="..."&gt;
	///     &lt;Product name="Writer" version="9.2" file="Writer.exe" info="..." show="true"/&gt;
	///   &lt;/Category&gt;
	///   &lt;Updater version="2.1" file="VelroRio90.exe"/&gt;
	/// &lt;/Update&gt;
	/// The installed list and the pending update are kept in the same format.
	/// </summary>
	internal static class UpdateManifest
	{
		/// <summary>
		/// Loads a manifest; anything that is not one throws XmlException.
		/// </summary>
		public static XmlDocument Load(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			XmlElement root = doc.DocumentElement;
			if (root.Name != "Update")
				throw new XmlException("The root element is not Update");
			Require(root, "version");
			foreach (XmlElement category in root.SelectNodes("Category"))
			{
				Require(category, "name");
				foreach (XmlElement product in category.SelectNodes("Product"))
				{
					Require(product, "name");
					Require(product, "version");
					Require(product, "file");
				}
			}
			XmlElement updater = Updater(doc);
			if (updater != null)
			{
				Require(updater, "version");
				Require(updater, "file");
			}
			return doc;
		}

		public static XmlDocument Load(string file)
		{
			using (FileStream stream = File.OpenRead(file))
				return Load(stream);
		}

		public static XmlElement Updater(XmlDocument manifest)
		{
			return (XmlElement)manifest.DocumentElement.SelectSingleNode("Updater");
		}

		public static XmlNodeList Products(XmlDocument manifest)
		{
			return manifest.SelectNodes("/Update/Category/Product");
		}

		public static Uri InfoUri(XmlElement element)
		{
			Uri uri;
			Uri.TryCreate(element.GetAttribute("info"), UriKind.Absolute, out uri);
			return uri;
		}

		/// <summary>
		/// One category UpdateItem per Category, holding a product UpdateItem for each Product
		/// whose version differs from the installed list's.
		/// </summary>
		public static ArrayList BuildUpdateList(XmlDocument manifest, XmlDocument installed)
		{
			ArrayList list = new ArrayList();
			foreach (XmlElement category in manifest.DocumentElement.SelectNodes("Category"))
			{
				UpdateItem categoryItem = new UpdateItem(category, null);
				foreach (XmlElement product in category.SelectNodes("Product"))
				{
					string oldVersion = InstalledVersion(installed, product.GetAttribute("name"));
					if (oldVersion != product.GetAttribute("version"))
						categoryItem.GetProductList().Add(new UpdateItem(product, oldVersion));
				}
				list.Add(categoryItem);
			}
			return list;
		}

		public static string InstalledVersion(XmlDocument installed, string name)
		{
			if (installed == null)
				return null;
			foreach (XmlElement product in Products(installed))
			{
				if (product.GetAttribute("name") == name)
					return product.GetAttribute("version");
			}
			return null;
		}

		private static void Require(XmlElement element, string attribute)
		{
			if (element.GetAttribute(attribute).Length == 0)
				throw new XmlException(string.Format("{0} has no {1}", element.Name, attribute));
		}
	}
}
