/*
 * Builds random player names from a name table. After waiting three frames, Start parses the text
 * asset, skipping its first line, and sorts each "type=text" line into one of five lists by type 1
 * to 5; only then is the random button wired. Each click, or a call to rndName, writes a new name
 * into the input.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;


public class RandomName : MonoBehaviour {

	public GameObject randname;
	public UIInput nameLabe;
	public TextAsset m_NameDataTextAsset;

	private ArrayList arrlist1 = new ArrayList();
	private ArrayList arrlist2 = new ArrayList();
	private ArrayList arrlist3 = new ArrayList();
	private ArrayList arrlist4 = new ArrayList();
	private ArrayList arrlist5 = new ArrayList();

	IEnumerator Start () {

		yield return null;
		yield return null;
		yield return null;

		List<string> nameDataList = new List<string>();
		using(StringReader stringReader = new StringReader(m_NameDataTextAsset.text))
		{
			string lineInfo = string.Empty;
			bool isReadTitle = false;
			while((lineInfo = stringReader.ReadLine()) != null)
			{
				// The first line is a header and is dropped.
				if(!isReadTitle)
				{
					isReadTitle = true;
				}
				else
				{
					nameDataList.Add(lineInfo);
				}
			}
		}

		for (int i = 0; i < nameDataList.Count; i++) {
				string LineStr = nameDataList[i];
				// A line without "=" makes codeitem[1] throw. Text after a second "=" is dropped,
				// and types other than 1 to 5 are ignored.
				string[] codeitem=LineStr.Split(new string[] { "=" }, System.StringSplitOptions.None);
				string type = codeitem[0];
				string nameTxt = codeitem[1];

				if(type == "1"){
					arrlist1.Add(nameTxt);
				}
				if(type == "2"){
					arrlist2.Add(nameTxt);
				}
				if(type == "3"){
					arrlist3.Add(nameTxt);
				}
				if(type == "4"){
					arrlist4.Add(nameTxt);
				}
				if(type == "5"){
					arrlist5.Add(nameTxt);
				}
		}

		UIEventListener.Get(randname).onClick = handler;                                                                                                           
	}

	public bool isVisible {
		set {
			randname.SetActive(value);
		}
	}

	private void handler(GameObject button)
	{
		nameLabe.value = randPlayName();
	}

	public void rndName() {
		handler(null);
	}

	// Update is called once per frame
	void Update () {
	
	}

	public string randPlayName() {
		// Integer Random.Range excludes the max, so ndtype is 0, 1 or 2, which picks the list
		// pairs 1+2, 1+3 or 4+5. An empty list gives index 0 and the lookup throws, so the table
		// must fill every list used.
		int ndtype = Random.Range(0, 3);
		ZMDebug.Log("dev nametype:" + ndtype);
		
		string rndname = "111";
		
		if (ndtype == 0) {
			int item1 = Random.Range(0, arrlist1.Count);
			int item2 = Random.Range(0, arrlist2.Count);
			rndname = arrlist1[item1].ToString() + arrlist2[item2].ToString();
			
		}
		
		if (ndtype == 1) {
			int item1 = Random.Range(0, arrlist1.Count);
			int item2 = Random.Range(0, arrlist3.Count);
			rndname = arrlist1[item1].ToString() + arrlist3[item2].ToString();
		}
		
		if (ndtype == 2) {
			int item1 = Random.Range(0, arrlist4.Count);
			int item2 = Random.Range(0, arrlist5.Count);
			rndname = arrlist4[item1].ToString() + arrlist5[item2].ToString();
		}

		return rndname;
	}
}
