using System;
using System.Collections;
using System.Xml;

namespace VelroRio.Control
{
	/// <summary>
	/// An entry of the update list: a category, whose product list holds its due products, or a
	/// product, with its installed (old) and offered (new) versions.
	/// </summary>
	public class UpdateItem
	{
		private readonly string m_name;
		private readonly Uri m_infoUri;
		private readonly bool m_show;
		private readonly string m_oldVersion;
		private readonly string m_newVersion;
		private readonly ArrayList m_productList = new ArrayList();

		/// <summary>The manifest element the item was read from.</summary>
		internal readonly XmlElement Element;

		internal UpdateItem(XmlElement element, string oldVersion)
		{
			Element = element;
			m_name = element.GetAttribute("name");
			m_infoUri = UpdateManifest.InfoUri(element);
			m_show = element.GetAttribute("show") != "false";
			m_oldVersion = oldVersion;
			m_newVersion = element.GetAttribute("version");
			Except = element.GetAttribute("except") == "true";
		}

		/// <summary>Set when the user leaves the product out of the update.</summary>
		public bool Except { get; set; }

		public string GetName()
		{
			return m_name;
		}

		public Uri GetUpdateInfoUri()
		{
			return m_infoUri;
		}

		public ArrayList GetProductList()
		{
			return m_productList;
		}

		public bool IsShow()
		{
			return m_show;
		}

		/// <summary>The installed version, or null when the product is not installed.</summary>
		public string GetOldVersion()
		{
			return m_oldVersion;
		}

		public string GetNewVersion()
		{
			return m_newVersion;
		}
	}

	/// <summary>
	/// A category of the installed list, with its installed products.
	/// </summary>
	public class InstallItem
	{
		private readonly string m_name;
		private readonly Uri m_infoUri;
		private readonly ArrayList m_productList = new ArrayList();

		internal InstallItem(XmlElement category)
		{
			m_name = category.GetAttribute("name");
			m_infoUri = UpdateManifest.InfoUri(category);
			foreach (XmlElement product in category.SelectNodes("Product"))
				m_productList.Add(new Product(product));
		}

		public string GetName()
		{
			return m_name;
		}

		public Uri GetInfoUri()
		{
			return m_infoUri;
		}

		public ArrayList GetProductList()
		{
			return m_productList;
		}
	}

	/// <summary>
	/// An installed product.
	/// </summary>
	public class Product
	{
		private readonly string m_name;
		private readonly string m_version;
		private readonly Uri m_infoUri;
		private readonly bool m_show;

		internal Product(XmlElement product)
		{
			m_name = product.GetAttribute("name");
			m_version = product.GetAttribute("version");
			m_infoUri = UpdateManifest.InfoUri(product);
			m_show = product.GetAttribute("show") != "false";
		}

		public bool isShow()
		{
			return m_show;
		}

		public string GetName()
		{
			return m_name;
		}

		public string GetVersion()
		{
			return m_version;
		}

		public Uri GetInfoUri()
		{
			return m_infoUri;
		}
	}
}
