/*
 * Builds the view model for one client's settings. Each named signature slot in the schema becomes
 * a NamedSignatureVm under the schema's key, filled with the signature ID that the settings assign
 * to that key. The list of signature appearances to choose from is kept alongside.
 */
using eSign.Components.Vms;
using eSign.Core.ClientSettings;
using eSign.Core.Signatures;
using System.Collections.Generic;
using System.Linq;

namespace eSign.UI.ViewModels
{
	internal class ClientSettingsVM
	{
		/// <summary>
		/// Select is deferred, so Signatures holds a query that wraps the signatures again each
		/// time it is enumerated.
		/// </summary>
		public ClientSettingsVM(ClientSettingsSchema schema, ClientSettings settings, IEnumerable<Signature> signatures)
			: this(schema, settings, signatures.Select(x => new SignatureAppearanceVM(x, false)))
		{
		}

		public ClientSettingsVM(ClientSettingsSchema schema, ClientSettings settings, IEnumerable<SignatureAppearanceVM> saVms)
		{
			this.Origin = schema?.Origin;
			this.NamedSignatures = new Dictionary<string, NamedSignatureVm>();
			this.Signatures = saVms;

			if (schema != null)
				foreach (var o in schema.NamedSignatures)
				{
					// Null when the settings, their NamedSignatures, the key or the stored entry
					// is missing, so a slot with no assignment is still listed.
					string sgnId = settings?.NamedSignatures != null && settings.NamedSignatures.ContainsKey(o.Key) ? settings.NamedSignatures[o.Key]?.SignatureId : null;

					var nsVm = new NamedSignatureVm()
					{
						Name = o.Value.Name,
						Description = o.Value.Description,
						SignatureId = sgnId
					};

					this.NamedSignatures.Add(o.Key, nsVm);
				}
		}

		public IEnumerable<SignatureAppearanceVM> Signatures { get; set; }

		public string Origin { get; set; }

		public Dictionary<string, NamedSignatureVm> NamedSignatures { get; set; }

		public class NamedSignatureVm
		{
			public string Name { get; set; }
			public string Description { get; set; }
			public string SignatureId { get; set; }
		}
	}
}
