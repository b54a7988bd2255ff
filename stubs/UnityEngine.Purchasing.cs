// Stand-in for Unity IAP (UnityEngine.Purchasing): products of a store that holds what a test adds.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string id { get; internal set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string localizedDescription { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		// Stand-in constructor.
		public Product(string id, string localizedPriceString, string localizedDescription, decimal localizedPrice)
		{
			definition = new ProductDefinition { id = id };
			metadata = new ProductMetadata { localizedPriceString = localizedPriceString, localizedDescription = localizedDescription, localizedPrice = localizedPrice };
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
	}

	public class ProductCollection
	{
		readonly List<Product> products = new List<Product>();

		public Product WithID(string id) { return products.Find(p => p.definition.id == id); }

		// Stand-in: puts a product in the store.
		public void Add(Product product) { products.Add(product); }
		internal void Clear() { products.Clear(); }
	}

	// Stand-in: the store's products; empty unless a test adds some.
	public static class StandInStore
	{
		public static readonly ProductCollection products = new ProductCollection();
	}
}
