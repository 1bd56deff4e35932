/*
 * Runs one premium currency purchase at a time as a state machine driven from Update.
 * AttemptPremiumCurrencyPurchase shows a scrim and requests the purchase. Each asynchronous
 * callback only records the transaction id, any error text and the next state, and the following
 * Update makes the next request to the manager singleton. The chain goes purchase, verify and
 * award, mark granted, then finalize. Reaching a finalize state returns to Idle and invokes the
 * stored success or failure callback. Initialize must run first so the scrim manager and store
 * reference exist.
 */
using System;
using UnityEngine;

namespace TorviVia
{
	public class StorePCTransactionManager : MonoBehaviour
	{
		/// <summary>
		/// WaitingForCallback parks the machine while a request is outstanding; every other
		/// non-Idle value is set by a callback and consumed by the next Update.
		/// </summary>
		private enum TransactionState
		{
			Idle,
			WaitingForCallback,
			PurchaseSuccess,
			PurchaseFailure,
			PurchaseVerifiedSuccess,
			PurchaseVerifiedFailure,
			ItemGrantSuccess,
			ItemGrantFailure,
			FinalizeSuccess,
			FinalizeFailure,
		}

		private TransactionState 	mState;

		private Store				mStoreRef;

		private string				mErrorTitle;
		private string				mErrorMessage;

		/// <summary>
		/// Set by each callback that carries an id, and cleared to empty whenever Update returns
		/// the machine to Idle.
		/// </summary>
		private string 				mTransactionId;

		private ScrimManagerController mScrimManager;

		private PurchaseOptionPremiumCurrency			mPurchaseOption;

		private System.Action		mOnSuccessCallback;
		private System.Action		mOnFailedCallback;

		/// <summary>
		/// Looks up the scrim manager only once, through the UIContentManager scene object; later
		/// calls only replace the store reference.
		/// </summary>
		public void Initialize(Store store)
		{
			mStoreRef = store;

			if (mScrimManager == null) {
				GameObject uiContentManager = GameObject.Find("UIContentManager");
				UiContentManager contentManagerComponent = uiContentManager.GetComponent<UiContentManager>() as UiContentManager;
				mScrimManager = contentManagerComponent.GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
			}
		}

		public void Update()
		{
			// Each result state issues one request and moves straight to WaitingForCallback, so it
			// is acted on in a single frame and the request is not repeated while the reply is
			// pending.
			switch(mState)
			{
			case TransactionState.Idle:
				// Do nothing.
				break;
			case TransactionState.WaitingForCallback:
				// Do nothing.
				break;
			case TransactionState.PurchaseSuccess:{
				// Verify item purchase with Nimble
				SundownNimbleMTXManager.Instance.AwardPremiumCurrencyThroughPurchase(mPurchaseOption, mTransactionId, OnPurchaseVerifiedSuccess, OnPurchaseVerifiedFailure);
				mState = TransactionState.WaitingForCallback;
					break;
				}
			// Purchase failure still goes through finalize, and whichever finalize callback
			// arrives decides the end state.
			case TransactionState.PurchaseFailure:
				ShowErrorMessagePopup();
				SundownNimbleMTXManager.Instance.Finalize(mTransactionId, OnFinalizeSuccess, OnFinalizeFailure);
				mState = TransactionState.WaitingForCallback;
				break;
			case TransactionState.PurchaseVerifiedSuccess:{
				SundownNimbleMTXManager.Instance.ItemGranted(mTransactionId, OnItemGrantedSuccess, OnItemGrantedFailure);
				mState = TransactionState.WaitingForCallback;
					break;
				}
			case TransactionState.PurchaseVerifiedFailure:{
				// Returns to Idle and hides the scrim at once, without waiting for the finalize
				// request issued here.
				mState = TransactionState.Idle;

				// Call the on fail callback if there is one.
				if(mOnFailedCallback != null) {
					mOnFailedCallback();
				}

				SundownNimbleMTXManager.Instance.Finalize(mTransactionId, OnFinalizeSuccess, OnFinalizeFailure);
				mScrimManager.HideScrim(ScrimType.TopLevel);
				// The error title and message is already set in the OnPurchaseVerifiedFailure function callback. So no need to set it here.
				mTransactionId = string.Empty;
					break;
				}
			case TransactionState.ItemGrantSuccess:
				SundownNimbleMTXManager.Instance.Finalize(mTransactionId, OnFinalizeSuccess, OnFinalizeFailure);
				mState = TransactionState.WaitingForCallback;
				break;
			case TransactionState.ItemGrantFailure:
				ShowErrorMessagePopup();
				SundownNimbleMTXManager.Instance.Finalize(mTransactionId, OnFinalizeSuccess, OnFinalizeFailure);
				mState = TransactionState.WaitingForCallback;
				break;
			case TransactionState.FinalizeSuccess:
				mState = TransactionState.Idle;
				// Call the on success callback if there is one.
				if(mOnSuccessCallback != null) {
					mOnSuccessCallback();
				}
				mTransactionId = string.Empty;
				break;
			case TransactionState.FinalizeFailure:
				mState = TransactionState.Idle;

				// Call the on fail callback if there is one.
				if(mOnFailedCallback != null) {
					mOnFailedCallback();
				}

				mScrimManager.HideScrim(ScrimType.TopLevel);
				mTransactionId = string.Empty;
				break;
			}
		}

		/// <summary>
		/// Returns false without touching any state while a transaction is in progress. Otherwise
		/// it stores the callbacks and option, shows the scrim, requests the purchase by
		/// FirstPartyStoreId and returns true.
		/// </summary>
		public bool AttemptPremiumCurrencyPurchase(PurchaseOptionPremiumCurrency option, System.Action onSuccessCallback = null, System.Action onFailedCallback = null)
		{
			// Don't allow another purchase if one is being processed.
			if (mState != TransactionState.Idle) {
				return false;
			}

			mOnSuccessCallback = onSuccessCallback;
			mOnFailedCallback = onFailedCallback;

			mPurchaseOption = option;

			// Add a scrim while the transaction is processing.
			mScrimManager.ShowScrim(ScrimType.TopLevel);

			// The state is set before the request, so a callback that fires during PurchaseItem is
			// not overwritten by this assignment.
			mState = TransactionState.WaitingForCallback;
			SundownNimbleMTXManager.Instance.PurchaseItem(mPurchaseOption.FirstPartyStoreId, OnPurchaseSuccess, OnPurchaseFailure);

			return true;
		}

		/// <summary>
		/// Callbacks only record data and the next state; the work they lead to happens in the next
		/// Update.
		/// </summary>
		public void OnPurchaseSuccess(string transactionId, string error)
		{
			mTransactionId = transactionId;
			mState = TransactionState.PurchaseSuccess;
		}

		public void OnPurchaseFailure(string transactionId, string error)
		{
			mTransactionId = transactionId;
			mErrorTitle = LocalizationUtil.LocPrint("TXT_PC_PURCHASE_FAILURE_TITLE");
			// Builds the text that ShowErrorMessagePopup reads later, with the error string
			// appended to the localized message.
			mErrorMessage = LocalizationUtil.LocPrint("TXT_PC_PURCHASE_FAILURE_MESSAGE\n") + error;
			mState = TransactionState.PurchaseFailure;
		}

		/// <summary>
		/// The verify callbacks carry no transaction id, so the id stored by OnPurchaseSuccess is
		/// the one the grant step uses.
		/// </summary>
		public void OnPurchaseVerifiedSuccess(string error)
		{
			mState = TransactionState.PurchaseVerifiedSuccess;
		}
		public void OnPurchaseVerifiedFailure(string error)
		{
			mErrorTitle = LocalizationUtil.LocPrint("TXT_PC_ITEM_VERIFY_FAILURE_TITLE");
			mErrorMessage = LocalizationUtil.LocPrint("TXT_PC_ITEM_VERIFY_FAILURE_MESSAGE\n") + error;
			mState = TransactionState.PurchaseVerifiedFailure;
		}

		public void OnItemGrantedSuccess(string transactionId, string error)
		{
			mTransactionId = transactionId;
			mState = TransactionState.ItemGrantSuccess;
		}
		public void OnItemGrantedFailure(string transactionId, string error)
		{
			mTransactionId = transactionId;
			mErrorTitle = LocalizationUtil.LocPrint("TXT_PC_ITEM_GRANT_FAILURE_TITLE");
			mErrorMessage = LocalizationUtil.LocPrint("TXT_PC_ITEM_GRANT_FAILURE_MESSAGE\n") + error;
			mState = TransactionState.ItemGrantFailure;
		}

		public void OnFinalizeSuccess(string transactionId, string error)
		{
			mTransactionId = transactionId;
			mState = TransactionState.FinalizeSuccess;
		}
		public void OnFinalizeFailure(string transactionId, string error)
		{
			mTransactionId = transactionId;
			mState = TransactionState.FinalizeFailure;
		}

		//------------------ Private Functions -------------------------------------
		private void ShowErrorMessagePopup()
		{
			// Shows a generic popup with the last stored error title and message and an OK option.
			mStoreRef.Navigator.ShowPopupGeneric(mErrorTitle, mErrorMessage, false, true,
			                                     new GenericPopup.GenericPopupOption(Localization.Get("TXT_BTN_OK"), null));
		}
	}
}
