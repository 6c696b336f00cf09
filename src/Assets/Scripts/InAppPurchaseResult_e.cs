// How an in-app purchase ended, as handed to an InAppPurchaseResultDelegate
public enum InAppPurchaseResult_e
{
	IAR_SUCCESS,
	IAR_ALREADY_PURCHASED,
	IAR_NO_CONNECT_TO_SERVERS,
	IAR_PRODUCT_NOT_VALIDATED,
	IAR_USER_CANCELLED,
}
