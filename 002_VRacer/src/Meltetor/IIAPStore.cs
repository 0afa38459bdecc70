/*
 * A store backend, initialized from an entry asset, that lists purchases and performs them.
 */
using System;
using System.Collections.Generic;

namespace Meltetor {
	public interface IIAPStore {
		void Init (IAPEntryAsset asset);
		List<IAPId> Purchased { get; }
		void Purchase (IAPId entry, Action success, Action cancelled);
	}
}
