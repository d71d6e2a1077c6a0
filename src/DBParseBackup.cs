/*
 * Keeps one user's backup dictionary in a Parse record found by user id and network name. Save
 * does nothing until Load has succeeded once. Load caches any existing record and passes its data
 * dictionary, or null, to ServerBackup.SetDict. Save then replaces the data field of the cached
 * record, or creates a record on the first save when none was found.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Parse;

public class DBParseBackup {
	public const string CLASS_NAME = "Backup";
	public const string NET = "net";
	public const string USER_ID = "uid";
	public const string DATA = "d";

	private ParseObject m_backupObject;
	private bool m_isLoaded;

	public DBParseBackup () {
	}

	public void Save (string uid, string net, IDictionary<string, object> dict) {
		if(!m_isLoaded) {
			return;
		}

		if(m_backupObject == null) {
			m_backupObject = new ParseObject (CLASS_NAME);
			m_backupObject [USER_ID] = uid;
			m_backupObject [NET] = net;
		}

		m_backupObject [DATA] = dict;

		m_backupObject.SaveAsync().ContinueWith(t => {
			if (t.IsCanceled) {
				Debug.Log("DBParseBackup.Save cancel");
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParseBackup.Save "+exc);
			} else {
				Debug.Log("DBParseBackup.Save SUCCESS");
			}
		});
	}

	public void Load(ServerBackup serverBackup) {
		// The id and network come from serverBackup.
		ParseQuery<ParseObject> query = ParseObject.GetQuery("Backup")
			.WhereEqualTo(USER_ID, serverBackup.userId)
				.WhereEqualTo(NET, serverBackup.network);
		query.FirstOrDefaultAsync().ContinueWith(t => {
			if (t.IsCanceled) {
				Debug.Log("DBParseBackup.Load cancel");
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParseBackup.Load "+exc);
			} else {
				Debug.Log("DBParseBackup.Load SUCCESS");
				m_isLoaded = true;

				ParseObject po = t.Result;
				if(po != null) {
					m_backupObject = po;

					IDictionary<string, object> dict = null;
					// If the data field is absent or not a dictionary, dict stays null and SetDict
					// receives null.
					m_backupObject.TryGetValue<IDictionary<string, object> > (DATA, out dict);

					serverBackup.SetDict (dict);
				} else {
					m_backupObject = null;
					serverBackup.SetDict (null);
				}
			}
		});
	}
}
