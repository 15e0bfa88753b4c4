using UnityEngine;

namespace Project.Common
{
    /// <summary>The texts of the support menu and the subscription popup, and the help slides' pictures.</summary>
    public partial class DataManager
    {
        /// <summary>Which account the account deletion's text is for.</summary>
        public enum ContractType
        {
            Null_Account,
            Organization_Personal,
            General,
        }

        /// <summary>The texts of the subscription popup: with and without a contract, without an expiry, the period, the cancellation.</summary>
        public enum PurchaseCheckType
        {
            ContractDialogText,
            NoContractDialogText,
            NotExpireText,
            PeriodText,
            PurchaseCancel,
        }

        /// <summary>The account deletion's text for the kind of account (data: ContractCancel/NAME).</summary>
        public TextAsset GetContractCancel(ContractType contractType)
        {
            return Resources.Load<TextAsset>("ContractCancel/" + contractType);
        }

        /// <summary>The subscription popup's text of that kind (data: SubscriptionCancel/NAME).</summary>
        public TextAsset GetSubscriptionCancel(PurchaseCheckType purchaseCheckType)
        {
            return Resources.Load<TextAsset>("SubscriptionCancel/" + purchaseCheckType);
        }

        /// <summary>The picture of a help slide (Tutorial/NAME); none for a page without a name.</summary>
        public Texture2D GetTutorialTexure(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            return Resources.Load<Texture2D>("Tutorial/" + name);
        }
    }
}
