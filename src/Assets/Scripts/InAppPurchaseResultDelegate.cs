// Called once an in-app purchase has ended, with how it ended
public delegate void InAppPurchaseResultDelegate(InAppPurchaseResult_e result);
