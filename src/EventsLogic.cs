/*
 * Picks a random event on a timer, where each entry's chance is proportional to its m_Power. Init
 * copies the table entries, sums their powers and sorts them. After that, Update counts m_Time
 * down by frame time and calls TriggerEvents when it reaches zero.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class EventsLogic
{
	private int m_AllPower;
	private int m_TriggerInterval; 
	private List<EventsTable> m_EventsTableList = new List<EventsTable>();

	private bool m_IsInited;

	private float m_Time = 100.0f;

	public EventsLogic(){

	}


	public void Init(JsonData data)
	{
		if(! data.Keys.Contains("MaxTimes"))
		{
		}

		var tableDict = SingletonMonoBehaviour<TablesManager>.Instance.GetEventsTableDictionary();
		foreach(KeyValuePair<uint , EventsTable> item in tableDict)
		{
			m_EventsTableList.Add(item.Value);
		}

		m_EventsTableList.ForEach(x => {
			m_AllPower += x.m_Power;
		});

		// Ascending by m_Power, so TriggerEvents checks lower-power entries first.
		m_EventsTableList.Sort((x, y) =>
		{
			if( x.m_Power >  y.m_Power ) 
			{
				return 1;
			}
			else if( x.m_Power == y.m_Power )
			{
				return 0;
			}
			else
			{
				return -1;
			}
		}
	);
		
		m_Time = m_TriggerInterval;
		m_IsInited = true;
	}


	public void Update()
	{
		if( ! m_IsInited)
		{
			return;
		}
		if( 0 >= m_Time )
		{
			m_Time = m_TriggerInterval ;
			TriggerEvents();
		}
		else
		{
			m_Time -= Time.deltaTime;
		}
	}

	private void TriggerEvents()
	{
		EventsTable table = null;

		// Integer Random.Range excludes the upper bound, so value runs from 0 to m_AllPower-1. For
		// example, with powers 1 and 3 and a value of 2, the first entry fails (2<1), value drops
		// to 1, and the second entry is picked.
		var value = Random.Range( 0 , m_AllPower);

		for(int i = 0 ; i < m_EventsTableList.Count ; i++)
		{
			var power = m_EventsTableList[i].m_Power;
			if( value < power )
			{
				table = m_EventsTableList[i];
				break;
			}
			value -= power;
		}

		if( table != null )
		{
		}
	}
}
