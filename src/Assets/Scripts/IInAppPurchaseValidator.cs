using System.Collections.Generic;

// What every in-app purchase validator offers: the front-facing InAppPurchaseValidator and the
// platform workers (AndroidInAppPurchaseValidator, MobirooInAppPurchaseValidator) it forwards to.
public interface IInAppPurchaseValidator
{
	void Setup(InAppPurchaseFirstTimeSetupCompleteDelegate firstTimeSetupCompleteDelegate, InAppPurchaseFirstTimeSetupFailDelegate firstTimeSetupFailDelegate);
	void SetupIAP(InAppPurchaseFirstTimeSetupCompleteDelegate _setupComplete);

	void PurchaseThing(int thingToPurchase, int numberToPurchase, InAppPurchaseResultDelegate purchaseResultDelegate);

	Dictionary<string, object> GetPurchaseReciept();
	string ServerName();
	string GetPurchaseData();
	bool ReadIAPDataFromString(string data);

	bool IsFullyAuthenticated();
	bool CheckValidity();
	bool IsValidStoreID(int storeID);

	IList<PurchasableBucksPack> PurchasableBucksPacks { get; }
	int EnergyUnitCostInBucks { get; }
}
