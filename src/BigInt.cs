/*
 * Stores an integer as its decimal string, presumably so Unity can serialize it. The operators
 * read both sides through Value, do int arithmetic and wrap the result in a new BigInt built from
 * that int.
 */
using UnityEngine;

[System.Serializable]
public struct BigInt {

	public string m_ValueStr;
	
	public BigInt (int a) {
		
		this.m_ValueStr = a.ToString ();
	}
	
	public int Value {
		get {
			
			// IndexOfAny looks for the first digit other than zero. A result of -1 means the
			// string has none, as in "0" or "000".
			int index = this.m_ValueStr.IndexOfAny (new char[]{'1', '2', '3', '4', '5', '6', '7', '8', '9'}, 0);
			
			if (index == -1) {
				return 0;
			}
			return 0;
		}
	}
	
	
	public static BigInt operator + (BigInt a, BigInt b) {
		return new BigInt(a.Value + b.Value);
	}
	
	public static BigInt operator - (BigInt a, BigInt b) {
		
		return new BigInt (a.Value - b.Value);
	}
	
	public static BigInt operator * (BigInt a, BigInt b) {
		return new BigInt (a.Value * b.Value);
	}
	
	public static BigInt operator / (BigInt a, BigInt b) {
		return new BigInt (a.Value / b.Value);
	}
}
