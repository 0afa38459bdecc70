/*
 * Fronts in-app purchasing: a store registers, purchases report through success or cancelled
 * callbacks and OnPurchase, and PurchasedCount returns how many of a product are owned with its
 * entry, optionally opening the store.
 */
using System;
using System.Collections.Generic;

namespace Meltetor {
	public interface IIAPChecker {
		void RegisterStore (IIAPStore store);
		bool StoreSupport { get; }
		bool FullGame { get; }
		int PurchasedCount (IAPId id, out IAPEntry entry, bool showStoreIfNot = false);
		void OpenStore (bool singleType, IAPEntry.Type type);
		bool CloseStore ();

		void Purchase (IAPId entry, Action success, Action cancelled);

		void NotifyPurchaseComplete ();

		List<IAPId> Purchased { get; }

		List<IAPEntry> Available { get; }

		event Action<IAPId> OnPurchase; 
	}
}
