/*
 * Merges signature appearances from a user folder and a built-in folder, with the user store
 * taking priority. Each public member first calls InitStores, which opens any store that is still
 * null. Lists are concatenated with user entries first. Single lookups use the user store's result
 * and fall back to the built-in store only when that result is null.
 */
using System.Collections.Generic;
using System.Linq;

namespace eSign.Core.Signatures
{
    public class SignatureAppearanceProvider
    {
        SignatureAppearanceStore _userStore;
        SignatureAppearanceStore _builtInStore;

        public SignatureAppearanceStore UserStore => _userStore;
        public SignatureAppearanceStore BuiltInStore => _builtInStore;
        public IEnumerable<Signature> Items
        {
            get
            {
                InitStores();

                // A store that is still null adds nothing, so Items can be empty but never null.
                var userItems = _userStore?.Items ?? new List<Signature>();
                var builtInItems = _builtInStore?.Items ?? new List<Signature>();

                return userItems.Concat(builtInItems);
            }
        }

        public SignaturePlacement Placement
        {
            get
            {
                InitStores();
                // The user store's placement wins even when the built-in store has one; the
                // built-in value is used only when the user value is null.
                return _userStore?.SignaturePlacement ?? _builtInStore?.SignaturePlacement;
            }
        }

        public string DefaultId
        {
            get
            {
                InitStores();
                return _userStore?.DefaultSignature ?? _builtInStore?.DefaultSignature;
            }
        }

        /// <summary>
        /// Like Items, a store that did not open (no folder yet) is skipped.
        /// </summary>
        public Signature GetById(string id)
        {
            InitStores();
            return _userStore?.GetById(id) ?? _builtInStore?.GetById(id);
        }

        public Signature GetDefault()
        {
            InitStores();
            return _userStore?.GetDefaultOrFirst() ?? _builtInStore?.GetDefaultOrFirst();
        }

        /// <summary>
        /// This runs on every access, so a store that came back null is retried on each later call
        /// instead of being cached as missing.
        /// </summary>
        void InitStores()
        {
            if (_userStore == null)
                _userStore = SignatureAppearanceStore.OpenStore(Helper.GetSignatureDir(), true);

            if (_builtInStore == null)
                _builtInStore = SignatureAppearanceStore.OpenStore(Helper.GetBuiltInSignatureDir(), true);
        }
    }
}
