/*
 * Builds and saves a record in the Parse class TestClass that holds a fixed id and a list of ten
 * string dictionaries, logging how the save ended.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class DBParseTest {
	private const string CLASS_NAME = "TestClass";
	private const string KEY_ID = "id";
	private const string KEY_LIST = "lst";

	private void Create() {
		ParseObject po = new ParseObject (CLASS_NAME);
		po [KEY_ID] = "123456";
		po [KEY_LIST] = MakeList();
		po.SaveAsync().ContinueWith(t => {
			if (t.IsCanceled) {
				Debug.Log("DBParse.Create cancel");
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParse.Create "+exc);
			} else {
				Debug.Log("DBParse.Create SUCCESS");
			}
		});
	}

	private IList<IDictionary<string, string> > MakeList() {
		IList<IDictionary<string, string> > lst = new List<IDictionary<string, string> >();
		for(int i=0; i<10; i++) {
			lst.Add(MakeDict(i));
		}
		return lst;
	}

	/// <summary>
	/// Every dictionary has the same three keys; only the value under "xxx" differs, and it holds
	/// the index, such as "3" for the fourth.
	/// </summary>
	private IDictionary<string, string> MakeDict(int i) {
		IDictionary<string, string> dict = new Dictionary<string, string> {
			{"a", "1"},
			{"ab", "xxx"},
			{"xxx", i.ToString()}
		};
		return dict;
	}

	private void AddUnique() {
	}

	private void Delete() {
	}
}
