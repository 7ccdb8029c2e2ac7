using System;
using System.Collections.Specialized;

namespace Keymap
{
	/// <summary>
	/// Lines of a keymap source file (.akt). Every line ends in CR LF.
	/// </summary>
	public class KMapUtils
	{
		public static string makeComment(string strComment)
		{
			return "// " + strComment + "\r\n" ;
		}

		/// <summary>
		/// A null value gives the keyword alone.
		/// </summary>
		public static string makeKeyword(string strKey, string strValue)
		{
			if (strValue == null)
			{
				return "#" + strKey + "\r\n" ;
			}
			return "#" + strKey + " " + strValue + "\r\n" ;
		}

		/// <summary>
		/// typ is 'v' for a vowel, 'a' for a consonant that takes an inherent "a", 'o' for the rest.
		/// </summary>
		public static string makeMapping(string strIn, string strOut, char typ)
		{
			return strIn + "\t" + strOut + "\t" + typ + "\r\n" ;
		}

		/// <summary>
		/// The reverse mapping of a row: its font characters give its transliteration.
		/// </summary>
		public static string makeMapping(System.Data.OleDb.OleDbDataReader r, char typ)
		{
			return makeMapping(r["FontChars"].ToString(), r["TransChars"].ToString(), typ) ;
		}

		public static string makeOther(System.Data.OleDb.OleDbDataReader r, char typ)
		{
			return makeMapping(r, typ) ;
		}

		/// <summary>
		/// Written once for each font character string; charsProcessed then maps it to its
		/// transliteration.
		/// </summary>
		private static string makeConsonant(string fontChars, string transChars, char typ, StringDictionary charsProcessed)
		{
			string strMapping = charsProcessed.ContainsKey(fontChars) ? "" : makeMapping(fontChars, transChars, typ) ;
			charsProcessed[fontChars] = transChars ;
			return strMapping ;
		}

		public static string makeFullConsonant(System.Data.OleDb.OleDbDataReader r, char typ, StringDictionary charsProcessed)
		{
			return makeConsonant(r["FontChars"].ToString(), r["TransChars"].ToString(), typ, charsProcessed) ;
		}

		/// <summary>
		/// A half form followed by the vowel sign "a" reads as the full consonant; the half form
		/// alone is written as an 'o' mapping.
		/// </summary>
		public static string makeHalfConsonant(System.Data.OleDb.OleDbDataReader r, char typ, StringDictionary charsProcessed, string vowelSignA)
		{
			string fontChars = r["FontChars"].ToString() ;
			string transChars = r["TransChars"].ToString() ;
			string strMapping = "" ;
			if (vowelSignA != null && vowelSignA.Length != 0)
			{
				strMapping = makeConsonant(fontChars + vowelSignA, transChars, typ, charsProcessed) ;
			}
			return strMapping + makeMapping(fontChars, transChars, 'o') ;
		}

		/// <summary>
		/// The sign stands before a consonant in the font but after it in speech: one mapping for
		/// each consonant written so far. A comment starts each run of rows of the same letter.
		/// </summary>
		public static string makePrefixVowelSign(System.Data.OleDb.OleDbDataReader r, StringDictionary charsProcessed, ref char typ)
		{
			string charType = r["CharTypeAsString"].ToString() ;
			char newTyp = charType == "Vowel Before Consonant" ? 'v' : 'a' ;
			string strMappings = "" ;
			if (newTyp != typ)
			{
				strMappings = makeComment("=*= " + charType) ;
				typ = newTyp ;
			}
			foreach (System.Collections.DictionaryEntry consonant in charsProcessed)
			{
				strMappings += makeMapping(r["FontChars"].ToString() + consonant.Key, consonant.Value + r["TransChars"].ToString(), typ) ;
			}
			return strMappings ;
		}

		/// <summary>
		/// The string's characters as they are, with no length prefix.
		/// </summary>
		public static void writeString(System.IO.BinaryWriter bw, string str)
		{
			bw.Write(str.ToCharArray()) ;
		}
	}
}
