/*
 * Sends an account's transactions in one POST, with a server-clock timestamp taken at construction
 * and the caller's nextId. Each transaction serializes itself, and the results keep the order of
 * the input list.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EternalRequestPostTransactions : ServerRequest
{
    public EternalRequestPostTransactions(string accountId, long nextId, List<Transaction> transactions)
    {
        RequestMethod = Method.POST;
        ResourceLocation = "/gamedata/account/" + accountId + "/transaction";
        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody.Add("timestamp", ServerClock.ToTimestamp(ServerClock.Now));
        requestBody.Add("nextId", nextId);
        List<object> transactionSerializedData = new List<object>();
        // An empty input list still sends a "transactions" key holding an empty array.
        foreach(Transaction transaction in transactions)
        {
            transactionSerializedData.Add(transaction.Serialize());
        }
        requestBody.Add("transactions", transactionSerializedData);
        Payload = Json.Serialize(requestBody);
    }
}
