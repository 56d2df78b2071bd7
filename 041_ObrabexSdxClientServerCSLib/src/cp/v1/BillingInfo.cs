namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class BillingInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private BillingLevel billingLevelField;
        
        private System.Nullable<decimal> balanceField;
        
        private string currencyCodeField;
        
        private bool isSuspendedField;
        
        public BillingLevel BillingLevel {
            get {
                return this.billingLevelField;
            }
            set {
                this.billingLevelField = value;
                this.RaisePropertyChanged("BillingLevel");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Balance {
            get {
                return this.balanceField;
            }
            set {
                this.balanceField = value;
                this.RaisePropertyChanged("Balance");
            }
        }
        
        public string CurrencyCode {
            get {
                return this.currencyCodeField;
            }
            set {
                this.currencyCodeField = value;
                this.RaisePropertyChanged("CurrencyCode");
            }
        }

        public bool IsSuspended {
            get {
                return this.isSuspendedField;
            }
            set {
                this.isSuspendedField = value;
                this.RaisePropertyChanged("IsSuspended");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

		public override bool Equals(object obj)
		{
			BillingInfo other = obj as BillingInfo;
			if (other == null) return false;

			return
                other.BillingLevel == this.BillingLevel &&
                other.CurrencyCode == this.CurrencyCode &&
                other.Balance == this.Balance;
		}

		public override int GetHashCode()
		{
			return (int)this.Balance.GetValueOrDefault();
		}

		public static bool operator ==(BillingInfo bi1, BillingInfo bi2)
		{
			bool bi1IsNull = (object)bi1 == null;
			bool bi2IsNull = (object)bi2 == null;
			if (bi1IsNull && bi2IsNull) return true;
			if (!bi1IsNull && !bi2IsNull) return bi1.Equals(bi2);
			return false;
		}

		public static bool operator !=(BillingInfo block1, BillingInfo block2)
		{
			return !(block1 == block2);
		}

        public override string ToString()
        {
            string resource;
            switch (this.BillingLevel)
            {
                case v1.BillingLevel.PayAsYouGo:
                    resource = "Prepaid";
                    break;
                case v1.BillingLevel.Subscription:
                    resource = "Subscription";
                    break;
                case v1.BillingLevel.Trial:
                    resource = "Trial";
                    break;
                default:
                    resource = "Not available";
                    break;
            }
            if (this.Balance.HasValue)
                resource += ", account balance: " + this.Balance.ToString() + " " + (this.CurrencyCode == "CCC" ? "credits" : this.CurrencyCode);
            return resource;
        }
    }
}
