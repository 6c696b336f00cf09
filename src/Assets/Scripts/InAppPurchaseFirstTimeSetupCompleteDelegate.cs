// Called when the store's products have been validated (or the purchase history restored)
public delegate void InAppPurchaseFirstTimeSetupCompleteDelegate();
