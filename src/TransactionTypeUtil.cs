/*
 * Converts TransactionType to and from its enum name; Enum.Parse is case-sensitive and throws on
 * unknown names.
 */
using System;

public class TransactionTypeUtil {
   public static string TransactionTypeToString(TransactionType type) {
      return type.ToString();
   }

   public static TransactionType StringToTransactionType(string value) {
      return (TransactionType)Enum.Parse(typeof(TransactionType), value);
   }
}
