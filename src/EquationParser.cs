/*
 * Evaluates arithmetic text to a float. Calls written Max(a,b), Min(a,b) and Random(a,b) are first
 * collapsed into plain numbers by ReplaceLogic, which recurses into nested calls and calls back
 * into parseMathString for each argument. The remaining text is then rewritten into an XPath
 * number() expression and evaluated by the .NET XPath engine.
 */
using UnityEngine;
using System.IO;
using System.Globalization;
using System.Xml.XPath;
using System.Text.RegularExpressions;

public class EquationParser {
	
	public static float parseMathString(string mathString) {
		try {
			mathString = ReplaceLogic(mathString, "Max");
			mathString = ReplaceLogic(mathString, "Random");
			mathString = ReplaceLogic(mathString, "Min");
			// Example: "2*3/4" becomes "number(2 * 3 div 4)", which evaluates to 1.5.
			string mathExpression = string.Format("number({0})", new Regex(@"([\+\-\*])").Replace(mathString, " ${1} ").Replace("/", " div ").Replace("%", " mod "));
			// XPath needs a context node, so a one-element document exists only to evaluate the
			// expression against.
			XPathDocument doc = new XPathDocument(new StringReader("<r/>"));
			XPathNavigator nav = doc.CreateNavigator();
			double result = (double)nav.Evaluate(mathExpression);
			return (float)result;
		}
		catch {
			// Any failure returns 0, so callers cannot tell an error from a real zero.
			return 0f;
		}
	}
	
	/// <summary>
	/// Example: "Max(1,Min(5,3))" first spans "1,Min(5,3"; the extra '(' widens it to "1,Min(5,3)";
	/// the inner call becomes "1,3"; the whole call is then replaced by "3".
	/// </summary>
	private static string ReplaceLogic(string source, string operation) {
		string keyStr = operation + "(";
		string str = source;
		while (str.IndexOf(keyStr) != -1) {
			int startIndex = str.IndexOf(keyStr) + keyStr.Length;
			int endIndex = str.IndexOf(')', startIndex) - 1;
			int length = endIndex - startIndex + 1;
			int extraParentCount = 0;
			string math = str.Substring(startIndex, length);
			// More '(' in the span than closings already skipped means a nested call ended it
			// early, so extend to the next ')'.
			while (math.Split('(').Length - 1 > extraParentCount) {
				extraParentCount++;
				endIndex = str.IndexOf(')', endIndex + 2) - 1;
				length = endIndex - startIndex + 1;
				math = str.Substring(startIndex, length);
			}
			// Nested calls are reduced first so the only comma left separates the two arguments.
			math = ReplaceLogic(math, "Random");
			math = ReplaceLogic(math, "Max");
			math = ReplaceLogic(math, "Min");
			string[] parts = math.Split(','); 
			float tmp = 0f;
			if (operation == "Max")
				tmp = Mathf.Max(parseMathString(parts[0]), parseMathString(parts[1]));
			else if (operation == "Min")
				tmp = Mathf.Min(parseMathString(parts[0]), parseMathString(parts[1]));
			else if (operation == "Random")
				tmp = Random.Range(parseMathString(parts[0]), parseMathString(parts[1]));
			// The result, in invariant-culture form, replaces the whole "Op(...)" text, and the
			// loop looks for the next occurrence.
			str = str.Substring(0, startIndex - keyStr.Length) + tmp.ToString(CultureInfo.InvariantCulture) + str.Substring(endIndex + 2, str.Length - endIndex - 2);
		}
		return str;
	}
}
