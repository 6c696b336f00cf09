// Called when the purchase history could not be restored from the store
public delegate void InAppPurchaseFirstTimeSetupFailDelegate();
