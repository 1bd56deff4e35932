/*
 * Event payload for transaction outcomes, carrying an optional parsed response dictionary that the
 * parameterless constructor leaves null.
 */
using System;
using System.Collections.Generic;

public class TransactionResultEventArgs : EventArgs {
   public TransactionResultEventArgs() {
      this.ParsedResponse = null;
   }

   public TransactionResultEventArgs(Dictionary<string,  object> parsedResponse) {
      this.ParsedResponse = parsedResponse;
   }

   public Dictionary<string,  object> ParsedResponse {
      get;
      set;
   }
}
