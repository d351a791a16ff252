/*
 * Keeps a map from customer Nid to a set of item Nids. The map is filled by the add and remove
 * calls or by FromBlob. ToBlob writes it as a token stream in which each customer token is
 * followed by that customer's item tokens.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
	{
	public class CustomerOfficeListItems
		{

		#region Member Data
		readonly Dictionary<int, sollevik.HashSet<int>> _customerOfficeListItems = new Dictionary<int, sollevik.HashSet<int>>();
		#endregion

		#region Methods
		public IEnumerable<int> GetCustomerOfficeListItems(int cusNid)
			{
			sollevik.HashSet<int> cusItemsSet = _customerOfficeListItems.GetOrDefault(cusNid);
			// When the lookup gives null, an empty sequence is returned so callers can always
			// enumerate the result.
			if (cusItemsSet == null)
				return Enumerable.Empty<int>();

			return cusItemsSet;
			}

		public void AddCustomerOfficeListItem(int cusNid, int itemNid)
			{
			var customerItemsSet = _customerOfficeListItems.GetOrInitialize(cusNid, () => new sollevik.HashSet<int>());
			customerItemsSet.Add(itemNid);
			}

		public void RemoveCustomerOfficeListItem(int cusNid, int itemNid)
			{
			var customerItemsSet = _customerOfficeListItems.GetOrInitialize(cusNid, () => new sollevik.HashSet<int>());
			customerItemsSet.Remove(itemNid);
			}


		public void Clear()
			{
			_customerOfficeListItems.Clear();
			}

		public string ToBlob()
			{
			//Get a list of all customers and a list of items for each of them
			var encoder = new MobileDatabase.Upload.TokenBlob();

			foreach (var customerOfficeList in _customerOfficeListItems)
				{
				var cusNid = customerOfficeList.Key;
				var itemsForCustomer = customerOfficeList.Value;
				encoder.AddInt((char)eToken.CusNid, cusNid);

				foreach (var itemNid in itemsForCustomer)
					encoder.AddInt((char)eToken.ItemNid, itemNid);
				}

			return encoder.ToString();
			}

		public static CustomerOfficeListItems FromBlob(string blob)
			{
			var items = new CustomerOfficeListItems();
			
			var tokens = MobileDatabase.Upload.TokenBlob.Tokens(blob);

			int cusNid = 0;

			// Tokens are read in order, and each item token is attached to the customer token seen
			// last. For example, the sequence customer 5, item 7, item 9, customer 8, item 2
			// rebuilds customer 5 with items 7 and 9 and customer 8 with item 2. An item token
			// before any customer token goes to customer 0, and any token other than these two
			// kinds is ignored.
			foreach (var tokenizedField in tokens)
				{
				var token = (eToken)tokenizedField.Token;
				switch (token)
					{
					case eToken.CusNid:
						cusNid = tokenizedField.IntValue;
						break;
					case eToken.ItemNid:
						var itemNid = tokenizedField.IntValue;
						items.AddCustomerOfficeListItem(cusNid, itemNid);

						break;
					}
				}

			return items;
			}

		private enum eToken
			{
			CusNid = 'c',
			ItemNid = 'i',
			}
		#endregion
		}
	}
