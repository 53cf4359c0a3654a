/*
 * Keeps the player's equipment in two lists, up to six worn items and a backpack of item slots,
 * and keeps the player's buffs and the server in step with them. New drops get rolled buffs from
 * the buff tables and are then worn, bagged or dropped. Swaps, removals and loads from server JSON
 * change the lists first and then reapply item buffs and set buffs through PlayerData's buff
 * logic. Slot positions are global: 0–5 are body slots and 6 onward are backpack slots, so bag
 * list indexes are offset by MAX_SLOT. Init must run first, because it fills the bag list and the
 * server ID table that later calls index into.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipmentLogic
{
	/// <summary>
	/// Raised at the end of every DropEquip call with the dropped item's table ID. It fires even
	/// when the item could not be stored.
	/// </summary>
	public delegate void NewEquipmentDelegate( int equipID );
	public event NewEquipmentDelegate	onGetNewEquipment;
	
	/// <summary>
	/// Worn items, at most one per m_BodyID. List order is append order, not body slot order, so
	/// body lookups search by m_BodyID.
	/// </summary>
	public List<EquipInfo>	m_EquipmentList			= new List<EquipInfo>();
	/// <summary>
	/// Backpack slots, filled to 18 entries by _JsonToEquiptItems; null marks an empty slot. Index
	/// i is global position i + MAX_SLOT.
	/// </summary>
	public List<EquipInfo>	m_BagEquipmentList		= new List<EquipInfo>();
	
	public EquipInfo		m_LatestDroppedEquip		= null;
	/// <summary>
	/// Set by SwitchItemsFromPool when a swap or take-off is staged locally without a server call.
	/// It holds the item that moved, and m_ToWhichSlot holds its target position.
	/// </summary>
	public EquipInfo		m_ServerSwitchingItem		= null;
	public int				m_ToWhichSlot				= 0;
	/// <summary>
	/// Incremented on every staged swap or take-off; this class never resets it.
	/// </summary>
	public int				m_SwitchedTimes				= 0;
	/// <summary>
	/// Name colors by quality, picked by GetNameColor and turned into hex label tags by
	/// Color10To16.
	/// </summary>
	public Color		m_ItemColorGreen 		= new Color( .0f, 1, .0f, 1 );
	public Color		m_ItemColorBlue 		= new Color( .0f, .70f, 1, 1 );
	public Color		m_ItemColorViolet 		= new Color( .57f, .0f, 1, 1 );
	public Color		m_ItemColorGolden 		= new Color( 1, .60f, .0f, 1 );
	
	/// <summary>
	/// Local server item IDs 1–18 live at the matching index; -1 means free and 1 means taken.
	/// Index 0 is never handed out, and 0 is what _GenerateItemServerID returns when no ID is free.
	/// </summary>
	public int[]		m_ItemServerIDArray			= new int[19];
	
	/// <summary>
	/// Records for up to three active sets. Entries 0–5 hold encoded set buffs as type * 100000 +
	/// value, and SetAddBuff fills one record per distinct set ID.
	/// </summary>
	public int[]		m_Set0BuffTypeValueArray	= new int[7]; // [6] for setID
	public int[]		m_Set1BuffTypeValueArray	= new int[7]; // [6] for setID
	public int[]		m_Set2BuffTypeValueArray	= new int[7]; // [6] for setID

	/// <summary>
	/// Number of body slots. It is also the offset between bag list indexes and global positions,
	/// and the cap UpdateByID enforces on worn items.
	/// </summary>
	private const int	MAX_SLOT					= 6;
	
    public EquipmentLogic()
    {
    }

    /// <summary>
    /// Must be called before any slot lookup. With null data the load returns at once, so the bag
    /// list stays empty and the server ID table stays all zeros.
    /// </summary>
    public void Init( LitJson.JsonData equipData )
    {
    	// -1 in entry 6 marks a set record as free for SetAddBuff to claim.
    	m_Set0BuffTypeValueArray[6] = -1;
    	m_Set1BuffTypeValueArray[6] = -1;
    	m_Set2BuffTypeValueArray[6] = -1;
    	
    	_JsonToEquiptItems( equipData );
    }
	// drop a piece of equipment
	// ifGamble (bool): is a piece of gamble item? 
	// itemID (-1, 1~12): specify what equipment to drop for certain use
	// dropQuality (1~5): specify the quality for certain use
	public EquipInfo DropEquip( bool ifGamble, int dropLevel, int itemID = -1, int dropQuality = 1, int upgradeCost = 0 )
	{
		// Stays true unless a non-gamble drop finds its body slot taken and the bag full; it is
		// passed to the equipment panel refresh.
		bool			isNewEquipGet		= true;
		
		EquipInfo		newEquip			= SingletonMonoBehaviour<ConfManager>.Instance.GenerateLevelDropItem( ifGamble, dropLevel, itemID );
		newEquip.m_DropLevel				= dropLevel;
		newEquip.m_RevialTotalCost			= upgradeCost;
		
		_DropItemSetupBuffs( newEquip, dropLevel, dropQuality );
		
		EquipInfo		existingEquip		= _GetItemOfCertainBodyID( newEquip.m_BodyID );

		// Global position of the first free bag slot, or -1. For example, bag index 2 free gives
		// 8.
		int				freeSlot			= GetFirstBackPackEmptySlot();
		bool			addNewEquip			=	true;
		
		// Three outcomes. A non-gamble item whose body slot is taken goes to the bag, or is not
		// stored when the bag is full. A gamble item always goes to the bag if there is room, and
		// is sent with isbuy 1. Otherwise the body slot is free and the item is worn at once.
		if( null != existingEquip && !ifGamble )
		{
			if( -1 != freeSlot )
			{
				m_BagEquipmentList[freeSlot-MAX_SLOT]	= newEquip;
			
				_RequestServerEquipNewItem( newEquip, dropLevel, upgradeCost, freeSlot, 0, SingletonMonoBehaviour<ConfManager>.Instance.m_LuckType );
			}
			else
			{
				isNewEquipGet = false;
				
				ZMDebug.Log( "body slot is taken, no space in back pack neither, new item can't be stored!" );
			}
		}
		else if( ifGamble )
		{
			ZMDebug.Log( "Game Event: get gamble item = " + newEquip.m_ID );
						
			// Same test as freeSlot != -1. With a full bag the gamble item is silently not stored,
			// but it is still returned and the event still fires.
			if( 0 <= freeSlot - MAX_SLOT )
			{
				m_BagEquipmentList[freeSlot-MAX_SLOT]	= newEquip;

				_RequestServerEquipNewItem( newEquip, dropLevel, upgradeCost, freeSlot, 1, SingletonMonoBehaviour<ConfManager>.Instance.m_LuckType );
			}
		}
		else
		{
			// Marks the worn case, so its buffs are applied below. Bagged items never give buffs
			// until they are swapped in.
			addNewEquip				= false;
		
			m_EquipmentList.Add( newEquip );
			
			_RequestServerEquipNewItem( newEquip, dropLevel, upgradeCost, newEquip.m_BodyID, 0, SingletonMonoBehaviour<ConfManager>.Instance.m_LuckType );
		
			GamePlayUI.Instance.showPopupWithTimeDelay( "EquipmentDroppedPopup", 1.5f );
		}
		
		// Reached only in the worn branch, because the gamble branch never clears addNewEquip.
		if( !ifGamble && !addNewEquip )
		{			
			ItemAddBuff( newEquip );
		}
		
		// The event and statistics run in all three branches, including drops that were not
		// stored.
		if( null != onGetNewEquipment )
		{
			onGetNewEquipment( newEquip.m_ID );
		}
		
		Calculator.DoStatistics( false, GlobalDefine.Statistics.TotalItemGet, 1 );
		
		GamePlayUI.Instance.epScript.Refresh( isNewEquipGet );
		
		return newEquip;
	}
	
	/// <summary>
	/// Rolls five buff slots for a new item. Slot 0 is the item's fixed effect type from
	/// EquipmentsTable; slots 1–4 are weighted random picks without repeats. Each value is (base
	/// value + drop level × level modifier × 1000) × random factor, and slots 1–4 are also scaled
	/// by the table's discount percent. The upgraded list starts as a copy of the base list and is
	/// scaled up when dropQuality is above 1.
	/// </summary>
	void	_DropItemSetupBuffs( EquipInfo equipInfo, int dropLevel, int dropQuality = 1 )
	{
		int[]			itemBuffIDArray			= new int[]{ -1, -1, -1, -1, -1 };
		
		int				buffID					= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentsTable>( (uint)equipInfo.m_ID ).m_EffectType;
	
		equipInfo.m_BaseBuffList[0].m_Description	= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)buffID ).m_Description;
		
		// 排除BuffType = 16 具有数据段的情况
		// 31~39 为16添加Data扩展
		// 为了避免BuffType=16的情况被上一个BuffType覆盖掉(毕竟 1+20(回血对应的Data) ) = 21 = 玩家升级速度增加? 这是错的)，
		// 所以暂时把Data在编辑器中加30(也即直接取TABLE值) (策划同意, 因为现有Buff ID< 30)
		// 在生成Buff后判断 > 30， 取值之后再 type = 16
		if( 30 < buffID && 40 > buffID )
		{
			// Types 31–39 are stored as PartnerSelfDPSRate with m_Data = type % 30; for example 34
			// gives m_Data 4. GetBuffType reverses this when talking to the server.
			equipInfo.m_BaseBuffList[0].m_Data			= ( buffID % 30 );
			
			buffID										= (int)GlobalDefine.eBuffType.PartnerSelfDPSRate;
		}
		
		equipInfo.m_BaseBuffList[0].m_BuffType				= (GlobalDefine.eBuffType) buffID;
		itemBuffIDArray[0]									= buffID;
		
		// The table lookups from here on use the remapped buffID. The description above was taken
		// from the unmapped ID.
		int				buffBaseValue							= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)buffID ).m_BuffBaseValue;
		float			buffLevelModifiy						= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)buffID ).m_LevelModifiy * 1000;
		float			buffDiscount;
		// GetUpgradeBuffDescription shows the possible range of a value using the same 0.8 and 1.2
		// multipliers passed here.
		float			buffRandomRate							= Calculator.NormalDistribution( 1, .1f, 1.2f, .8f );
		// Worked example: base 50, modifier 0.002 (×1000 = 2) and drop level 10 give 70; a random
		// factor of 1.1 then gives 77 after truncation.
		equipInfo.m_BaseBuffList[0].m_Value						= (int)( (buffBaseValue + dropLevel * buffLevelModifiy) * buffRandomRate );
		
        // itemBuffIDArray holds the already chosen types and -1 for unfilled slots, so each pick
        // excludes only types already on this item.
        for( int i=1 ; i<5; ++i )
        {
			itemBuffIDArray[i]									= _GenerateBuffTypes( equipInfo, itemBuffIDArray, itemBuffIDArray[0], itemBuffIDArray[1], itemBuffIDArray[2], itemBuffIDArray[3] );
			equipInfo.m_BaseBuffList[i].m_BuffType				= (GlobalDefine.eBuffType)itemBuffIDArray[i];
			
			// A type with no ItemBuffTable row keeps its type, but its description and value are
			// left as they were.
			if( null != SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)( itemBuffIDArray[i] ) ) )
			{
				equipInfo.m_BaseBuffList[i].m_Description			= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)(itemBuffIDArray[i]) ).m_Description;
				
				buffBaseValue										= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)( itemBuffIDArray[i] ) ).m_BuffBaseValue;
				buffLevelModifiy									= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)(itemBuffIDArray[i]) ).m_LevelModifiy * 1000;
				// Discount is a percent, so 50 halves the value. Slot 0 never gets a discount.
				buffDiscount										= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)(itemBuffIDArray[i]) ).m_Discount / 100f;
				
				buffRandomRate										= Calculator.NormalDistribution( 1, .1f, 1.2f, .8f );
				
				equipInfo.m_BaseBuffList[i].m_Value					= (int)(( (buffBaseValue + dropLevel * buffLevelModifiy) * buffDiscount ) * buffRandomRate);
			}
        }
        
        // build upgradeBuff
        for( int i=0 ; i< 5 ; ++i )
        {
			// The copy is taken before the remap below. So for types 31–39 the upgraded entry
			// keeps the raw type and the m_Data it had before this step.
			BuffInfo		tmpBuff		= new BuffInfo();
			tmpBuff.m_BuffType			= equipInfo.m_BaseBuffList[i].m_BuffType;
			tmpBuff.m_Value				= equipInfo.m_BaseBuffList[i].m_Value;
			
			tmpBuff.m_Description		= equipInfo.m_BaseBuffList[i].m_Description;
			
			tmpBuff.m_Data				= equipInfo.m_BaseBuffList[i].m_Data;
			
			if( 30 < (int)equipInfo.m_BaseBuffList[i].m_BuffType && 40 > (int)equipInfo.m_BaseBuffList[i].m_BuffType )
			{
				equipInfo.m_BaseBuffList[i].m_Data				= ( (int)equipInfo.m_BaseBuffList[i].m_BuffType % 30 );
			
				equipInfo.m_BaseBuffList[i].m_BuffType			= GlobalDefine.eBuffType.PartnerSelfDPSRate;
			}
			
			equipInfo.m_UpgradedBuffList[i]	= tmpBuff;
        }
        
        // Quality 1 leaves upgraded values equal to base values and leaves m_Quality as set by the
        // item generator.
        if( 1 < dropQuality )
        {
        	// Upgrade template row index; for example quality 3 reads row 20.
        	int				quality			= 10 * ( dropQuality - 1 );
        	
	        equipInfo.m_Quality				= dropQuality;
	        
	        for( int i=0 ; i<5 ; ++i )
	        {
				equipInfo.m_UpgradedBuffList[i].m_Value			= UpgradeAlgorithem( (int)equipInfo.m_BaseBuffList[i].m_BuffType, equipInfo.m_BaseBuffList[i].m_Value, quality );
			}
        }
	}
	
	/// <summary>
	/// Picks one buff type by weight from the deputy buff table. Keys must run contiguously from 1
	/// to Count-1, because they are read by index. Types listed in buffTypes are left out of both
	/// the total and the walk, so weights of excluded types do not shift the intervals. Returns 1
	/// if no interval matches.
	/// </summary>
	int		_GenerateBuffTypes( EquipInfo equipInfo, int[] buffTypes, int ignoreBuff1, int ignoreBuff2, int ignoreBuff3, int ignoreBuff4 )
	{
		//设置随机Buff项
		Dictionary<uint, EquipmentDeputbuffTable>	equipBuffDictionary		= SingletonMonoBehaviour<TablesManager>.Instance.GetEquipmentDeputbuffTableDictionary();
		
		int			equipBuffDictCount		= equipBuffDictionary.Count;
		
		int			ratioTotal				= 0;	
		int			ratioCtr				= 0;
		
        // A rate of -1 stops the summing early, after that -1 has been added to the total.
        for( int i=1 ; i<equipBuffDictCount ; ++i )
        {
			if( (buffTypes[0]) != i && (buffTypes[1]) != i && (buffTypes[2]) != i && (buffTypes[3]) != i )
			{
				ratioCtr			= equipBuffDictionary[ (uint)i ].m_Rate;
				ratioTotal			+= ratioCtr;
				
				if( -1 == ratioCtr )
				{
					break;
				}
			}
        }
		
		// The integer overload of Random.Range excludes its upper bound. Example: rates 10, 20 and
		// 30 for keys 1–3 give a total of 60 and a pick from 1–59. The intervals are [1,11),
		// [11,31) and [31,61), so a pick of 15 selects key 2.
		int			calculateWhich			= UnityEngine.Random.Range( 1, ratioTotal );
		
        int			bottomVal				= 1;
        int			topVal					= 1;
        
		int			eachBuffType			= 1;

		
        for( int i=1 ; i<equipBuffDictCount ; ++i )
        {
			if( (buffTypes[0]) != i && (buffTypes[1]) != i && (buffTypes[2]) != i && (buffTypes[3]) != i )
			{
				// Each eligible key owns the half-open interval from the running bottom to bottom
				// + its rate. The walk starts at 1 to match the lowest possible pick.
				bottomVal				= topVal;
				topVal					= bottomVal + (SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentDeputbuffTable>( (uint)(i) ).m_Rate);	
				
				if( bottomVal <= calculateWhich && calculateWhich < topVal )
				{
					eachBuffType		= i;
					
					break;
				}
			}
        }
        
		// 处理两个同时为 BuffType = 1 的情况
		if( 1 == buffTypes[0] && 1 == eachBuffType )
		{
			// Only logged; the repeated type is still returned.
			ZMDebug.Log( "!!!!!!!!!!!!Error: "+ equipInfo.m_Name +" got 2 same buffs!" );
		}

		return eachBuffType;
	}
	
	public List<EquipInfo> GetOwnEquips()
	{
		return m_EquipmentList;
	}
	
	public List<EquipInfo> GetBagEquipmentList()
	{
		return m_BagEquipmentList;
	}
	// updates the equipInfo by id
	public bool UpdateByID( EquipInfo equipInfo, bool isAdd = true )
	{
		// Replaces the worn entry with the same table ID, or appends when there is room. Always
		// returns true, even when nothing changed because the list was full.
		int index = m_EquipmentList.FindIndex( x => x.m_ID == equipInfo.m_ID );
		if( index >= 0 )
			m_EquipmentList[index] = equipInfo;
		else if( isAdd && m_EquipmentList.Count < MAX_SLOT )
			m_EquipmentList.Add( equipInfo );
		return true;
	}
	
	public bool DelEquiptItem(int equipID)
	{
		// Find gives null when nothing matches, so the result is false and the list is untouched.
		// Only the first match is removed. No buffs or server calls are made here.
		EquipInfo		deleteEquipItem		= m_EquipmentList.Find( x => x.m_ID == equipID );
		
		bool			ifFound				= m_EquipmentList.Contains( deleteEquipItem );
		
		if( ifFound )
		{
			m_EquipmentList.Remove( deleteEquipItem );
		}

		return ifFound;
	}
	
	/// <summary>
	/// Handles a selection in global slot numbering. A bag slot (above 5) moves the item onto the
	/// body, swapping with any worn item of the same body ID. A body slot (0–5) takes the worn item
	/// off into the first free bag slot. Set buffs are always removed before the lists change and
	/// re-added after, so removal uses the old piece counts and addition uses the new ones.
	/// </summary>
	public void SwitchItemsFromPool( EquipInfo curSelectedItem, int selectedSlotNum )
	{
		int 		bodyId				= null != curSelectedItem ? curSelectedItem.m_BodyID : -1;
		
		//if body part has an item equiped
		EquipInfo	curEquipedItem		= m_EquipmentList.Find( x => x.m_BodyID == bodyId );

		EquipInfo 	curReplacedItem		= null;
		
		int 		freeSlotNum			= GetFirstBackPackEmptySlot();
		
       	if( null == curSelectedItem )
       	{
            ZMDebug.Log( "Nothing to Switch!" );
            
            return;
        }
        else if( 5 < selectedSlotNum )
        {
			// From here curSelectedItem is assumed to be the item at bag position selectedSlotNum.
			curReplacedItem				= curSelectedItem;

			//if body part doesn't has item, switch the item from backpack to bodwaypart
			if( null == curEquipedItem )
			{
				// Clears the three set records as well. ResetSetBuffs(true) below refills them
				// from the new worn list.
				ResetSetBuffs( false );			

				m_EquipmentList.Add( curReplacedItem );
				
				ItemAddBuff( curReplacedItem );
				
				m_BagEquipmentList[selectedSlotNum-MAX_SLOT] = null;
				
				RequestServerSwitchItem( curReplacedItem, curReplacedItem.m_BodyID );
				
				ResetSetBuffs( true );
			}
			else	//if bodwaypart has item , switch the items
			{
				// Only this path and the empty-slot path send nothing to the server about the swap
				// in one case: here the move is only staged in m_ServerSwitchingItem and
				// m_ToWhichSlot.
				ResetSetBuffs( false );

				ItemRemoveBuff( curEquipedItem );
	
				m_EquipmentList.Remove( curEquipedItem );
				
				m_EquipmentList.Add( curReplacedItem );
                
				m_BagEquipmentList[selectedSlotNum-MAX_SLOT] = curEquipedItem;
				
				// The item now worn and the worn item's body slot are recorded for a later server
				// sync. switchCountDown is stamped with the current time.
				m_ServerSwitchingItem	= curReplacedItem;
				m_ToWhichSlot			= curEquipedItem.m_BodyID;
				
				m_SwitchedTimes++;
				
				GamePlayUI.Instance.switchCountDown	= Time.time;
				
				ItemAddBuff( curReplacedItem );
                
				ResetSetBuffs( true );
			}
		}
		else if( selectedSlotNum >= 0 && selectedSlotNum < 6 )
		{
			// Take-off needs both a worn item with the selected item's body ID and a free bag
			// slot; otherwise only a warning is logged.
			if( null != curEquipedItem && freeSlotNum > -1 )
			{
				GamePlayUI.Instance.epScript.currentEquip.selected	= false;
				
				ResetSetBuffs( false );			
				
				ItemRemoveBuff( curEquipedItem );
				
				m_EquipmentList.Remove( curEquipedItem );
				
				m_BagEquipmentList[freeSlotNum-MAX_SLOT] = curEquipedItem;
				
				m_ToWhichSlot			= freeSlotNum;
				m_ServerSwitchingItem	= curEquipedItem;
				
				m_SwitchedTimes++;
				
				GamePlayUI.Instance.switchCountDown	= Time.time;
				
				ResetSetBuffs( true );
			}
			else
			{
				ZMDebug.Log( "Warning: Nothing in new item slot nor being selected!" );
			}
		}
		else
		{
			ZMDebug.Log( "Warning: Nothing in new item slot nor being selected!" );
		}
	}
	
	/// <summary>
	/// Returns the item's sprite name, or null for a null item.
	/// </summary>
	public string GetSpriteNewItemName( EquipInfo currentItemInfo )
	{
		string	iconName		= null;
		
		if( null != currentItemInfo )
		{
			iconName			= currentItemInfo.m_SpriteName;
		}
		
		return iconName;
	}
	
	/// <summary>
	/// Builds a signed display string for buff slot buffID, where stored values are tenths of a
	/// percent (77 shows as 7.7%). The flag pairs choose base only, the added part (factor - 1) or
	/// the full value (factor ×). Any other pair leaves the figure null, which concatenates as
	/// nothing.
	/// </summary>
	public string GetUpgradeBuffDescription( EquipInfo equipInfo, int buffID, float factor, bool onlyFigure, bool showMaxnMin, bool onlyShowBaseBuff, bool showBaseNAddon )
	{
		string				description				= null;
		string				figure					= null;

		float				buffValueBase			= 0.0f;
		
		buffValueBase								= equipInfo.m_BaseBuffList[buffID].m_Value;
		
		if( onlyShowBaseBuff && !showBaseNAddon )	// for EquipmentDropped popup and ItemDetailBackPackedPopup, show base buff only
		{
			figure									= System.Math.Round( buffValueBase / 10.0f, 2 ) + "%";
		}
		else if( !onlyShowBaseBuff && !showBaseNAddon )	// for ItemDetailCurrentBuffPopup, show added buff
		{
			figure									= System.Math.Round( (factor - 1.0f) * (buffValueBase / 10.0f), 2 ) + "%";
		}
		else if( !onlyShowBaseBuff && showBaseNAddon )	// for ItemAttributes, show added buff + base buff
		{
			figure									= System.Math.Round( factor * (buffValueBase / 10.0f), 2 ) + "%";
		}
		
		// Slots above the item's quality are not active, matching ItemAddBuff's 0..m_Quality
		// range, so they show "???".
		if( buffID > equipInfo.m_Quality )
		{
			figure									= "???";
		}
		
		if( onlyFigure )	// only need the figures
		{
			description							= string.Empty + figure;
			
			// For a drop at upgrade level 0, appends the possible roll range, ±20% around the
			// unrolled value. For example, an unrolled 70 shows "(5.6%-8.4%)".
			if( showMaxnMin && 0 == equipInfo.m_Level )	// only for EquipmentDropped popup, show maximum/minimum value
			{
				// Converts PartnerSelfDPSRate back to its 31–39 table ID so the right row is read.
				int			buffTypeValue			= GetBuffType( (int)equipInfo.m_UpgradedBuffList[buffID].m_BuffType, equipInfo, buffID );
				
				ItemBuffTable		itemBuff			= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)( buffTypeValue ) );
			
				float				buffBaseValue		= itemBuff.m_BuffBaseValue;
				float				buffLevelModifiy	= itemBuff.m_LevelModifiy * 1000;
				
				float				buffDiscount		= 1;
				if( 0 != buffID )
				{
					buffDiscount					= itemBuff.m_Discount / 100f;
				}
				
				int					valueNoRate			= (int)( ( buffBaseValue + equipInfo.m_DropLevel * buffLevelModifiy ) * buffDiscount );
	
				if( buffID <= equipInfo.m_Quality )
				{
					figure							= System.Math.Round( ((valueNoRate * 0.8f) / 10.0f), 1 ) + "%";
					description						= description + "(" + figure;
					figure							= System.Math.Round( ((valueNoRate * 1.2f) / 10.0f), 1 ) + "%";
					description						= description + "-" + figure + ")";
				}
			}
		}
		else				// twice, show description
		{
			description								= equipInfo.m_BaseBuffList[buffID].m_Description + " " + figure;
		}
		
		// These three types are shown with a minus sign and all others with a plus. The sign goes
		// before the whole text, including any description.
		if( equipInfo.m_BaseBuffList[buffID].m_BuffType == GlobalDefine.eBuffType.SkillCDRate ||
			equipInfo.m_BaseBuffList[buffID].m_BuffType == GlobalDefine.eBuffType.DmgReduceRate ||
			equipInfo.m_BaseBuffList[buffID].m_BuffType == GlobalDefine.eBuffType.LevelUpCostDownRate )		// minus values
		{
			description								= "-" + description;
		}
		else
		{
			description								= "+" + description;
		}

		return description;
	}
	
	/// <summary>
	/// Scales a buff value by m_BuffAdd from the upgrade template row itemLevel; buffType is not
	/// used. The result is truncated toward zero.
	/// </summary>
	public int UpgradeAlgorithem( int buffType, int buffValue, int itemLevel )
	{
		return (int)( buffValue * SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentUpgradeTemplateTable>( (uint)( itemLevel ) ).m_BuffAdd );
    }
	
	/// <summary>
	/// Quality 4 and above is golden, 3 violet, 2 blue, and anything else, including 0 or negative,
	/// green.
	/// </summary>
	public Color	GetNameColor( int quality )
	{
		Color		itemNameColor		= m_ItemColorGreen;
		
		if( 4 <=       quality )
	    	itemNameColor				= m_ItemColorGolden;
	    else if( 3 ==  quality )
	    	itemNameColor				= m_ItemColorViolet;
	    else if( 2 ==  quality )
	    	itemNameColor				= m_ItemColorBlue;
	    else
	    	itemNameColor				= m_ItemColorGreen;
	    
	    return itemNameColor;
	}
	
	/// <summary>
	/// Gives the item a local server ID and posts it with both buff lists to the loot endpoint. The
	/// ID is written into equipInfo before posting, and the local lists are already changed by the
	/// caller. The reply only goes to _ResponseValidateEquip, which logs a non-zero result and
	/// undoes nothing.
	/// </summary>
	void	_RequestServerEquipNewItem( EquipInfo equipInfo, int dropLevel, int upgradeCost, int slotNum, int isbuy, int luckType )
	{
		// Returns 0 when all 18 IDs are taken or when the table was never reset by a load.
		int					equipItemID			= _GenerateItemServerID();
		
		equipInfo.m_ServerID						= equipItemID;
		
		// Types are sent in table form, with PartnerSelfDPSRate turned back into 30 + m_Data. Both
		// lists read m_Data from the base list.
		object[]			baseBuffs			=
													new object[]
													{
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_BaseBuffList[0].m_BuffType, equipInfo, 0 ),"bufValue",equipInfo.m_BaseBuffList[0].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_BaseBuffList[1].m_BuffType, equipInfo, 1 ),"bufValue",equipInfo.m_BaseBuffList[1].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_BaseBuffList[2].m_BuffType, equipInfo, 2 ),"bufValue",equipInfo.m_BaseBuffList[2].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_BaseBuffList[3].m_BuffType, equipInfo, 3 ),"bufValue",equipInfo.m_BaseBuffList[3].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_BaseBuffList[4].m_BuffType, equipInfo, 4 ),"bufValue",equipInfo.m_BaseBuffList[4].m_Value )
													};
													
		object[]			upgradeBuffs		=
													new object[]
													{
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[0].m_BuffType, equipInfo, 0 ),"bufValue",equipInfo.m_UpgradedBuffList[0].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[1].m_BuffType, equipInfo, 1 ),"bufValue",equipInfo.m_UpgradedBuffList[1].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[2].m_BuffType, equipInfo, 2 ),"bufValue",equipInfo.m_UpgradedBuffList[2].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[3].m_BuffType, equipInfo, 3 ),"bufValue",equipInfo.m_UpgradedBuffList[3].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[4].m_BuffType, equipInfo, 4 ),"bufValue",equipInfo.m_UpgradedBuffList[4].m_Value )
													};
													
		LitJson.JsonData 	equipData 			=
			                                    ServerManager.Hash(
	                                            "id", equipItemID,
	                                            "pos", slotNum,
	                                            "equipmentid", equipInfo.m_ID,
	                                            "equipment_quality", equipInfo.m_Quality,
	                                            "equipment_level", equipInfo.m_Level,
	                                            "bufList", upgradeBuffs,
	                                            "bufBaseList", baseBuffs
	                                        );
	                                        
		LitJson.JsonData	dataUpload			=	ServerManager.Hash(
	                                            				"level", dropLevel,
					                                            "equipment", equipData,
					                                            "isbuy", isbuy,
					                                            "luck_type", luckType,
					                                            "reveial_num", SingletonMonoBehaviour<PlayerData>.Instance.reliveCount,
				                                            	"upgradecost", upgradeCost
				                                        	);
														ZMDebug.Log( dataUpload.ToJson() );
		SingletonMonoBehaviour<ServerManager>.Instance.Post( "/equip/loot_equipment/", _ResponseValidateEquip, dataUpload, true );
	}
	
	/// <summary>
	/// Posts the item's server ID and target position. The reply handling is the same log-only
	/// callback.
	/// </summary>
	public void	RequestServerSwitchItem( EquipInfo equipInfo, int toWhichSlot )
	{
		int					equipItemID			= equipInfo.m_ServerID;
		
		LitJson.JsonData	dataUpload			=	ServerManager.Hash(
																	"id", equipItemID,
																	"pos", toWhichSlot
																);
														ZMDebug.Log( dataUpload.ToJson() );
		SingletonMonoBehaviour<ServerManager>.Instance.Post( "/equip/equip_equipment/", _ResponseValidateEquip, dataUpload, true );
	}
	
	/// <summary>
	/// Sends the upgraded buff list along with target quality, level and cost. It changes nothing
	/// locally.
	/// </summary>
	public void	RequestServerUpgradeItem( EquipInfo equipInfo, int slotNum, int toQuality, int toLevel, int costValue )
	{
		int					equipItemID			= equipInfo.m_ServerID;
		
		object[]			buffs				=	new object[]
													{
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[0].m_BuffType, equipInfo, 0 ),"bufValue",equipInfo.m_UpgradedBuffList[0].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[1].m_BuffType, equipInfo, 1 ),"bufValue",equipInfo.m_UpgradedBuffList[1].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[2].m_BuffType, equipInfo, 2 ),"bufValue",equipInfo.m_UpgradedBuffList[2].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[3].m_BuffType, equipInfo, 3 ),"bufValue",equipInfo.m_UpgradedBuffList[3].m_Value ),
														ServerManager.Hash( "bufType",GetBuffType( (int)equipInfo.m_UpgradedBuffList[4].m_BuffType, equipInfo, 4 ),"bufValue",equipInfo.m_UpgradedBuffList[4].m_Value )
													};
													
		LitJson.JsonData	dataUpload			=	ServerManager.Hash(
																	"pos",	slotNum,
																	"id",	equipItemID,
																	"to_quality",	toQuality,
																	"to_level",		toLevel,
																	"bufList",		buffs,
																	"costValue",	costValue
																);
		SingletonMonoBehaviour<ServerManager>.Instance.Post( "/upgrade/equipment/", _ResponseValidateEquip, dataUpload, true );
	}
	
	/// <summary>
	/// Logs any result other than "0" and otherwise does nothing. A null reply is ignored.
	/// </summary>
	void	_ResponseValidateEquip( LitJson.JsonData data )
	{
    	if( null != data )
    	{
			if( !data[ "result" ].ToString().Equals( "0" ) )
			{
				ZMDebug.Log( "result = " + data[ "result" ] );
			}
        }
    }
    
	/// <summary>
	/// The source position is taken from m_BodyID, so it is a body slot 0–5.
	/// </summary>
	public void	RequestServerTakeoffItem( EquipInfo equipInfo )
	{
		int					equipItemID			= equipInfo.m_ServerID;
		
		LitJson.JsonData	dataUpload			=	ServerManager.Hash(
																	"id", equipItemID,
																	"from_pos", equipInfo.m_BodyID
																);
														ZMDebug.Log( dataUpload.ToJson() );
		SingletonMonoBehaviour<ServerManager>.Instance.Post( "/equip/takeoff_equipment/", _ResponseValidateEquip, dataUpload, true );
	}
	
	/// <summary>
	/// saleNum is the salvage reward worked out locally by GetItemSalvagingRevial with the same
	/// useGem flag.
	/// </summary>
	public void	RequestServerSellItem( EquipInfo equipInfo, int useGem )
	{
		int					equipItemID			= equipInfo.m_ServerID;
		
		LitJson.JsonData	dataUpload			=	new LitJson.JsonData();
														dataUpload[ "id" ]			= equipItemID;
														dataUpload[ "use_gem" ]		= useGem;
														
														dataUpload[ "saleNum" ]		= GetItemSalvagingRevial( equipInfo, useGem );
														ZMDebug.Log( dataUpload.ToJson() );
		SingletonMonoBehaviour<ServerManager>.Instance.Post( "/equip/sale_equipment/", _ResponseValidateEquip, dataUpload, true );
	}
	
	/// <summary>
	/// Rebuilds both lists from server JSON keyed by global position: keys "0"–"5" are worn, and
	/// "6" onward are bag slots up to m_BackPackCapacity. Worn items get their buffs applied right
	/// away. Set buffs are then applied once per distinct set, up to three sets. Items whose table
	/// ID is unknown are skipped, which leaves a gap.
	/// </summary>
	void	_JsonToEquiptItems( LitJson.JsonData equipData )
	{
		if( null == equipData )
		{
			return;
		}
		
		m_EquipmentList.Clear();
		
		// Frees IDs 1–18 before marking the ones the server reports. Each reported "id" must fall
		// in 0–18 to index the table.
		for( int i=1 ; i<19 ; ++i )
		{
			m_ItemServerIDArray[i]		= -1;
		}
			
		for( int i=0 ; i<MAX_SLOT ; ++i )
		{
			string				slotIndex					= i.ToString();
			
			if( equipData.Keys.Contains( slotIndex ) )
			{
				int				itemID						= int.Parse( equipData[slotIndex]["equipmentid"].ToString() );
				
				EquipInfo		itemInfo					= SingletonMonoBehaviour<TablesManager>.Instance.GetEquipInfoByID( (uint)itemID );
				
				if( null == itemInfo )
				{
					ZMDebug.Log( "No valid item found when loading EquipInfos from server!" );
					
					continue;	// do not load error items
				}
				
				itemInfo.m_ServerID						= int.Parse( equipData[slotIndex]["id"].ToString() );
				m_ItemServerIDArray[itemInfo.m_ServerID]= 1;

				itemInfo.m_Level						= int.Parse( equipData[slotIndex]["equipment_level"].ToString() );
				itemInfo.m_Quality						= int.Parse( equipData[slotIndex]["equipment_quality"].ToString() );	
				
				itemInfo.m_DropLevel					= int.Parse( equipData[slotIndex]["game_level"].ToString() );
				
				itemInfo.m_RevialTotalCost				= int.Parse( equipData[slotIndex]["upgradeCost"].ToString() );
				
				LitJson.JsonData	upgradeBuffs		= equipData[slotIndex]["bufList"];
				LitJson.JsonData	baseBuffs			= equipData[slotIndex]["bufBaseList"];
				
				// A buff type of 0 is skipped and leaves that slot as the table template had it.
				// The upgraded list is read at the same index, so both lists must be the same
				// length.
				for( int j=0 ; j<baseBuffs.Count ; ++j )
				{
					GlobalDefine.eBuffType	buffBaseType		= (GlobalDefine.eBuffType)( int.Parse( baseBuffs[j]["bufType"].ToString() ) );
					
					if( 0 == (int)buffBaseType )
					{
						continue;
					}
					
					itemInfo.m_BaseBuffList[j].m_Description			= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)buffBaseType ).m_Description;
					
					int					vBaseValue							= int.Parse( baseBuffs[j]["bufValue"].ToString() );
					
					// Same 31–39 remap as at drop time, applied to both lists.
					if( (int)buffBaseType > 30 && (int)buffBaseType < 40 )
					{
						itemInfo.m_BaseBuffList[j].m_Data				= ( (int)buffBaseType % 30 );
					
						buffBaseType									= GlobalDefine.eBuffType.PartnerSelfDPSRate;
					}
					
					itemInfo.m_BaseBuffList[j].m_BuffType				= buffBaseType;
					
					itemInfo.m_BaseBuffList[j].m_Value					= vBaseValue;
					
					
					GlobalDefine.eBuffType	buffUpgradeType		= (GlobalDefine.eBuffType)( int.Parse( upgradeBuffs[j]["bufType"].ToString() ) );
					int						vUpgradeValue		= int.Parse( upgradeBuffs[j]["bufValue"].ToString() );
					
					itemInfo.m_UpgradedBuffList[j].m_Description		= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)buffUpgradeType ).m_Description;
					
					if( 30 < (int)buffUpgradeType && 40 > (int)buffUpgradeType )
					{
						itemInfo.m_UpgradedBuffList[j].m_Data			= ( (int)buffUpgradeType % 30 );
					
						buffUpgradeType									= GlobalDefine.eBuffType.PartnerSelfDPSRate;
					}
					
					itemInfo.m_UpgradedBuffList[j].m_BuffType			= buffUpgradeType;
					
					itemInfo.m_UpgradedBuffList[j].m_Value				= vUpgradeValue;
				}
				
				m_EquipmentList.Add( itemInfo );
				
				ItemAddBuff( itemInfo );
			}
		}

		m_BagEquipmentList.Clear();
		
		// Always 18 slots; the bag loop below stays in range only while m_BackPackCapacity is at
		// most 18.
		for( int i=0 ; i<18 ; ++i )
		{
			m_BagEquipmentList.Add( null );
		}
		
		for( int i=0 ; i<SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity ; ++i )
		{
			string				slotIndex			= ( i + MAX_SLOT ).ToString();
			
			if( equipData.Keys.Contains( slotIndex ) )
			{
				m_BagEquipmentList[i]				= null;
				
				int				itemID						= int.Parse( equipData[slotIndex]["equipmentid"].ToString() );
				
				EquipInfo		itemInfo					= SingletonMonoBehaviour<TablesManager>.Instance.GetEquipInfoByID( (uint)itemID );
				
				if( null == itemInfo )
				{
					continue;	// do not load error items
				}
				
				itemInfo.m_ServerID						= int.Parse( equipData[slotIndex]["id"].ToString() );
				m_ItemServerIDArray[itemInfo.m_ServerID]= 1;
				
				itemInfo.m_Level						= int.Parse( equipData[slotIndex]["equipment_level"].ToString() );
				itemInfo.m_Quality						= int.Parse( equipData[slotIndex]["equipment_quality"].ToString() );
				
				itemInfo.m_DropLevel					= int.Parse( equipData[slotIndex]["game_level"].ToString() );
				
				itemInfo.m_RevialTotalCost				= int.Parse( equipData[slotIndex]["upgradeCost"].ToString() );
				
				LitJson.JsonData	upgradeBuffs		= equipData[slotIndex]["bufList"];
				LitJson.JsonData	baseBuffs			= equipData[slotIndex]["bufBaseList"];
				
				for( int j=0 ; j<baseBuffs.Count ; ++j )
				{
					GlobalDefine.eBuffType	buffBaseType		= (GlobalDefine.eBuffType)( int.Parse( baseBuffs[j]["bufType"].ToString() ) );
					
					int						vBaseValue			= int.Parse( baseBuffs[j]["bufValue"].ToString() );
					
					if( 0 == (int)buffBaseType )
					{
						continue;
					}
					
					itemInfo.m_BaseBuffList[j].m_Description							= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)buffBaseType ).m_Description;
					
					if( 30 < (int)buffBaseType && 40 > (int)buffBaseType )
					{
						itemInfo.m_BaseBuffList[j].m_Data				= ( (int)buffBaseType % 30 );
					
						buffBaseType									= GlobalDefine.eBuffType.PartnerSelfDPSRate;
					}
					
					itemInfo.m_BaseBuffList[j].m_BuffType				= buffBaseType;
					
					itemInfo.m_BaseBuffList[j].m_Value					= vBaseValue;
					
					
					GlobalDefine.eBuffType	buffUpgradeType		= (GlobalDefine.eBuffType)( int.Parse( upgradeBuffs[j]["bufType"].ToString() ) );
					
					itemInfo.m_UpgradedBuffList[j].m_Description		= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>( (uint)buffUpgradeType ).m_Description;
					
					int						vUpgradeValue		= int.Parse( upgradeBuffs[j]["bufValue"].ToString() );
					
					if( 30 < (int)buffUpgradeType && 40 > (int)buffUpgradeType )
					{
						itemInfo.m_UpgradedBuffList[j].m_Data					= ( (int)buffUpgradeType % 30 );
					
						buffUpgradeType											= GlobalDefine.eBuffType.PartnerSelfDPSRate;
					}
					
					itemInfo.m_UpgradedBuffList[j].m_BuffType					= buffUpgradeType;
					
					itemInfo.m_UpgradedBuffList[j].m_Value						= vUpgradeValue;
				}
				
				m_BagEquipmentList[i]				= itemInfo;
			}
		}


		int							currentSetNums;
		int							equipedSetItemNums,			equipedSetQual;
		
		SetsInfo					setsInfo;
		
		List<int>					calculatedSets				= new List<int>();
		// Up to three distinct set IDs are handled. A fourth distinct set on the worn items is
		// ignored.
		for( int i=0 ; i<3 ; ++i )
		{
			calculatedSets.Add( -1 );
		}
		
		for( int i=0 ; i<m_EquipmentList.Count ; ++i )
		{
			EquipInfo				equipInfo					= m_EquipmentList[i];
			
			// -1 for fewer than two pieces, which gives 0 pieces and quality -1 below under C#
			// integer division and remainder.
			currentSetNums										= GetEquipedSetItemNumbersNQuality( equipInfo.m_SetID );
			
			equipedSetItemNums									= currentSetNums / 100;
			equipedSetQual										= currentSetNums % 100;
			
			for( int j=0 ; j<3 ; ++j )
			{
				// Claims the first free entry only for an unseen set. Once claimed, later j values
				// fail the test because the set ID now matches an entry.
				if( -1 == calculatedSets[j] && equipInfo.m_SetID != calculatedSets[0] && equipInfo.m_SetID != calculatedSets[1] && equipInfo.m_SetID != calculatedSets[2] )
				{
					calculatedSets[j]							= equipInfo.m_SetID;
					
					setsInfo									= SingletonMonoBehaviour<TablesManager>.Instance.GetSetsInfoByID( (uint)(equipInfo.m_SetID) );

					// Runs even with fewer than two pieces; quality -1 keeps the multiplier at
					// 1.0.
					SetupSetBuffs( setsInfo, equipedSetQual );
					
					if( -1 != currentSetNums )
					{					
						SetAddBuff( setsInfo, equipedSetItemNums );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first worn item with this body ID, or null.
	/// </summary>
	EquipInfo	_GetItemOfCertainBodyID( int bodyID )
	{
		for( int i=0 ; i<m_EquipmentList.Count ; ++i )
		{
			if( m_EquipmentList[i].m_BodyID == bodyID )
			{
				return m_EquipmentList[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Hands out the lowest free ID from 1 to 18 and marks it taken. 0 means none is free.
	/// </summary>
	int				_GenerateItemServerID()
	{
		for( int i=1 ; i<19 ; ++i )
		{
			if( -1 == m_ItemServerIDArray[i] )
			{
				m_ItemServerIDArray[i] = 1;
				
				return i;
			}
		}
		
		return 0;
	}

	/// <summary>
	/// Cost of the next upgrade step. Combined level is level + (quality - 1) × 10, so level 3 at
	/// quality 2 gives 13, and row 14 of the template is read. Levels outside 1–39 skip the tables
	/// and return 1.
	/// </summary>
	public int		UpgradeCostCalculate( EquipInfo equipInfo )
	{
		int		selectedItemLevel		= equipInfo.m_Level + ( equipInfo.m_Quality - 1 ) * 10;
		
		float	costBase				= 1;
		float	upgradeAddCost			= 1;
		float	upgradeCost				= 1;
		
		// Level 0 at quality 1 gives 0 and so costs 1. Combined level 40 and above also falls
		// through to 1.
		if( 1 <= selectedItemLevel && 40 > selectedItemLevel )
		{
			selectedItemLevel++;
			
			upgradeAddCost				= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>( (uint)(equipInfo.m_DropLevel) ).m_EqmUpgradeAddCost;
			
			costBase					= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentUpgradeTemplateTable>( ( (uint)selectedItemLevel ) ).m_CostBase;
		}
		
		upgradeCost						= costBase * upgradeAddCost;
		
		return (int)upgradeCost;
	}
	
	/// <summary>
	/// Salvage reward: the drop level's recycle value plus everything spent upgrading the item.
	/// Without gems it is cut to 65%, 65% or 63% for card level 3, 2 or 1 when that card count is
	/// positive, and to 50% otherwise. For example, 200 at card level 3 gives 130, using integer
	/// division.
	/// </summary>
	public int		GetItemSalvagingRevial( EquipInfo equipInfo, int useGem )
	{
		int	rate	= (int)SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>( (uint)(equipInfo.m_DropLevel) ).m_Recycle;

		rate		+= equipInfo.m_RevialTotalCost;
		
		if( 0 == useGem )
		{
			if( 3 == SingletonMonoBehaviour<PlayerData>.Instance.m_card_level && 0 < SingletonMonoBehaviour<PlayerData>.Instance.card3_count )
			{
				rate	*= 65; rate	/= 100;
			}
			else if( 2 == SingletonMonoBehaviour<PlayerData>.Instance.m_card_level && 0 < SingletonMonoBehaviour<PlayerData>.Instance.card2_count )
			{
				rate	*= 65; rate	/= 100;
			}
			else if( 1 == SingletonMonoBehaviour<PlayerData>.Instance.m_card_level && 0 < SingletonMonoBehaviour<PlayerData>.Instance.card1_count )
			{
				rate	*= 63; rate	/= 100;
			}
			else
			{
				rate	*= 50; rate	/= 100;
			}
		}
		
		return rate;
	}
	
	/// <summary>
	/// Gem cost to salvage at full value. Row 10's value is a percent off the figure, and a card
	/// discount of 80%, 85% or 88% follows. Example: 1000 with a table value of 20 gives 800, card
	/// level 2 gives 680, and the 500 cap then gives 500.
	/// </summary>
	public int		GetItemSalvagingDiamondCost( int revialFigure )
	{
		float	rate	= (float)SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<GlobaConfTable>(10).m_Value / 100;
		
		int		cost	= (int)( revialFigure * ( 1 - rate ) );
		
		if( 3 == SingletonMonoBehaviour<PlayerData>.Instance.m_card_level && 0 < SingletonMonoBehaviour<PlayerData>.Instance.card3_count )
		{
			cost			*= 80; cost	/= 100;
		}
		else if( 2 == SingletonMonoBehaviour<PlayerData>.Instance.m_card_level && 0 < SingletonMonoBehaviour<PlayerData>.Instance.card2_count )
		{
			cost			*= 85; cost	/= 100;
		}
		else if( 1 == SingletonMonoBehaviour<PlayerData>.Instance.m_card_level && 0 < SingletonMonoBehaviour<PlayerData>.Instance.card1_count )
		{
			cost			*= 88; cost	/= 100;
		}
		
		// The result is always between 1 and 500.
		cost			= Mathf.Min( 500, cost );
		cost			= Mathf.Max( 1, cost );
		
		return cost;
	}
	
	/// <summary>
	/// Applies upgraded buff slots 0 through m_Quality inclusive, so quality 2 applies three slots.
	/// ItemRemoveBuff walks the same range with the same BuffInfo objects, so the two calls must
	/// bracket any change to m_Quality or the buff values.
	/// </summary>
	public void ItemAddBuff( EquipInfo equipInfo )
	{
		string str	= "Add buff: Item " + equipInfo.m_ID + ": ";
		
		for( int i=0 ; i<=equipInfo.m_Quality ; ++i )
		{
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.AddBuff( equipInfo.m_UpgradedBuffList[i] );
			
			str	+= (int)equipInfo.m_UpgradedBuffList[i].m_BuffType + ":" + equipInfo.m_UpgradedBuffList[i].m_Value + "; ";
		}
	}
	
	public void ItemRemoveBuff( EquipInfo equipInfo )
	{
		string str	= "Remove buff: Item " + equipInfo.m_ID + ": ";
		
		for( int i=0 ; i<=equipInfo.m_Quality ; ++i )
		{
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.RemoveBuff( equipInfo.m_UpgradedBuffList[i] );
			
			str += (int)equipInfo.m_UpgradedBuffList[i].m_BuffType + ":" + equipInfo.m_UpgradedBuffList[i].m_Value + "; ";
		}
	}
	
	/// <summary>
	/// Applies set bonuses by piece count: slot 1 at 2 or more pieces, slot 2 only at exactly 3
	/// pieces on a 3-part set, slot 3 at 4 or more, and slot 5 at exactly 6. Each bonus is also
	/// recorded as type × 100000 + value; for example type 5 value 120 gives 500120. The record
	/// then goes into the first free set record.
	/// </summary>
	public void	SetAddBuff( SetsInfo setsInfo, int setItemCount )
	{
		string	str					= "Set Add buff: Set " + setsInfo.m_ID + ": ";
		
		int[] set_buff_type_array	= new int[7];
		
		int	set_buff_num			= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<SetTable>( (uint)(setsInfo.m_ID) ).m_PartCount;

		if( 2 <= setItemCount )
		{
			set_buff_type_array[6]				= setsInfo.m_ID;
			
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.AddBuff( setsInfo.m_SetUpgradedBuffList[1] );
			
			set_buff_type_array[1]				= (int)(setsInfo.m_SetUpgradedBuffList[1].m_BuffType) * 100000 + setsInfo.m_SetUpgradedBuffList[1].m_Value;
			str									+= (int)(setsInfo.m_SetUpgradedBuffList[1].m_BuffType) + ":" + setsInfo.m_SetUpgradedBuffList[1].m_Value + "; ";
		}
		
		if( 3 == setItemCount && 3 == set_buff_num )
		{
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.AddBuff( setsInfo.m_SetUpgradedBuffList[2] );
			
			set_buff_type_array[2]				= (int)(setsInfo.m_SetUpgradedBuffList[2].m_BuffType) * 100000 + setsInfo.m_SetUpgradedBuffList[2].m_Value;
			str									+= (int)(setsInfo.m_SetUpgradedBuffList[2].m_BuffType) + ":" + setsInfo.m_SetUpgradedBuffList[2].m_Value + ", partCount = " + set_buff_num + "; ";
		}
		
		if( 4 <= setItemCount )
		{
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.AddBuff( setsInfo.m_SetUpgradedBuffList[3] );
			
			set_buff_type_array[3]				= (int)(setsInfo.m_SetUpgradedBuffList[3].m_BuffType) * 100000 + setsInfo.m_SetUpgradedBuffList[3].m_Value;
			str									+= (int)(setsInfo.m_SetUpgradedBuffList[3].m_BuffType) + ":" + setsInfo.m_SetUpgradedBuffList[3].m_Value + "; ";
		}
		
		if( 6 == setItemCount )
		{
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.AddBuff( setsInfo.m_SetUpgradedBuffList[5] );
			
			set_buff_type_array[5]				= (int)(setsInfo.m_SetUpgradedBuffList[5].m_BuffType) * 100000 + setsInfo.m_SetUpgradedBuffList[5].m_Value;
			str									+= (int)(setsInfo.m_SetUpgradedBuffList[5].m_BuffType) + ":" + setsInfo.m_SetUpgradedBuffList[5].m_Value;
		}
		
		// The record arrays are replaced by this call's array. So entry 6 ends as the set ID only
		// when at least two pieces are worn, and 0 otherwise.
		if( -1 == m_Set0BuffTypeValueArray[6] )
		{
			m_Set0BuffTypeValueArray[6]			= setsInfo.m_ID;
			m_Set0BuffTypeValueArray			= set_buff_type_array;
		}
		
		if( -1 == m_Set1BuffTypeValueArray[6] && setsInfo.m_ID != m_Set0BuffTypeValueArray[6] )
		{
			m_Set1BuffTypeValueArray[6]			= setsInfo.m_ID;
			m_Set1BuffTypeValueArray			= set_buff_type_array;
		}
		
		if( -1 == m_Set2BuffTypeValueArray[6] && setsInfo.m_ID != m_Set0BuffTypeValueArray[6] && setsInfo.m_ID != m_Set1BuffTypeValueArray[6] )
		{
			m_Set2BuffTypeValueArray[6]			= setsInfo.m_ID;
			m_Set2BuffTypeValueArray			= set_buff_type_array;
		}
		
		ZMDebug.Log( str + ". END! " );
	}
	
	/// <summary>
	/// Removes the same piece-count bonuses SetAddBuff applies, so it must get the same piece count
	/// and the same SetsInfo values. It then clears all three set records, not just this set's.
	/// </summary>
	public void	SetRemoveBuff( SetsInfo setsInfo, int setItemCount )
	{
		int		curItemID			= setsInfo.m_ID;
		
		string	str					= "Set Remove buff: Item " + curItemID + ": ";
		
		int		effect_type_id;
		
		SetTable	setTable			= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<SetTable>( (uint)(curItemID) );
		
		int		set_buff_num		= setTable.m_PartCount;
		
		if( 2 <= setItemCount )
		{
			effect_type_id			= setTable.m_EffInfoArray[1].m_Type;

			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.RemoveBuff( setsInfo.m_SetUpgradedBuffList[1] );
			
			str						+= ( "" + effect_type_id + " removed; " );
		}
		
		if( 3 == setItemCount && 3 == set_buff_num )
		{
			effect_type_id			= setTable.m_EffInfoArray[2].m_Type;
			
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.RemoveBuff( setsInfo.m_SetUpgradedBuffList[2] );

			str						+= ( "" + effect_type_id + " removed; " );
		}
		
		if( 4 <= setItemCount )
		{
			effect_type_id			= setTable.m_EffInfoArray[3].m_Type;

			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.RemoveBuff( setsInfo.m_SetUpgradedBuffList[3] );

			str						+= ( "" + effect_type_id + " removed; " );
		}
		
		if( 6 == setItemCount )
		{
			effect_type_id			= setTable.m_EffInfoArray[5].m_Type;

			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.RemoveBuff( setsInfo.m_SetUpgradedBuffList[5] );
			
			str						+= ( "" + effect_type_id + " removed" );
		}
		
		
		for( int i=0 ; i<6 ; ++i )
		{
			m_Set0BuffTypeValueArray[i]	= 0;
			m_Set1BuffTypeValueArray[i]	= 0;
			m_Set2BuffTypeValueArray[i]	= 0;
		}
		
		m_Set0BuffTypeValueArray[6]		= -1;
		m_Set1BuffTypeValueArray[6]		= -1;
		m_Set2BuffTypeValueArray[6]		= -1;
		
		ZMDebug.Log( str + ". END!" );
	}

	/// <summary>
	/// Turns 0–1 channels into six hex digits, truncating each. For example m_ItemColorBlue gives
	/// 0, 178 and 255, which is "00B2FF". Alpha is dropped.
	/// </summary>
	public string Color10To16( Color col )
	{
		int r =(int)(col.r * 255);
		int g =(int)(col.g * 255);
		int b =(int)(col.b * 255);
		string strR = r.ToString("X2");
		string strG = g.ToString("X2");
		string strB = b.ToString("X2");

		return strR + strG + strB;
	}
	
	/// <summary>
	/// Writes the name in its quality color tag and a white "Lv." with the drop level, in the
	/// bracketed color tags UILabel renders.
	/// </summary>
	public void	SetItemNameLabel( UILabel nameLabel, EquipInfo equipInfo )
	{
		nameLabel.text			= null;
		
		string		color16		= Color10To16( GetNameColor( equipInfo.m_Quality ) );
		
		string		level		= "[FFFFFF]Lv." + equipInfo.m_DropLevel + "[-]";
		
		nameLabel.text			+= ( "[" + color16 + "]" + equipInfo.m_Name + "[-]  " + level );
	}

	/*
		xy	x: equipedSetItemNums	y: equipedSetQual
	*/
	public int	GetEquipedSetItemNumbersNQuality( int setID )
	{
		// Counts worn items of this set that sit in body slots 0–5, tracking the lowest quality.
		// That minimum starts at 4, so higher qualities count as 4.
		int			setItemNums			= 0;
		int			setItemQuality		= 4;
		
		for( int i=0 ; i<m_EquipmentList.Count ; ++i )
		{
			for( int j=0 ; j<6 ; ++j )
			{
				if( m_EquipmentList[i].m_BodyID == j && m_EquipmentList[i].m_SetID == setID )
				{
					setItemNums++;
					
					if( setItemQuality > m_EquipmentList[i].m_Quality )
					{
						setItemQuality	= m_EquipmentList[i].m_Quality;
					}
				}
			}
		}
		
		// Packs count × 100 + quality; three pieces at lowest quality 2 give 302. Fewer than two
		// pieces give -1.
		int			retVal					= -1;
		
		if( 2 <= setItemNums )
		{
			retVal							= setItemNums * 100 + setItemQuality;
		}
		
		return retVal;
	}


	/// <summary>
	/// Fills the set's upgraded bonus list from SetTable, scaling every value by the rate for
	/// quality 1–4. Any other quality, including -1, keeps the multiplier at 1.0. Values are
	/// truncated to int.
	/// </summary>
	public void	SetupSetBuffs( SetsInfo setsInfo, int quality )
	{
		int		setID 					= setsInfo.m_ID;
		
		SetTable		setTable		= SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<SetTable>( (uint)(setsInfo.m_ID) );
		
		float	qualRate				= 1.0f;

		for( int i=0 ; i<=quality ; ++i )
		{
			if( 1 == quality )
			{
				qualRate				= setTable.m_GreenRate;
			}
			else if( 2 == quality )
			{
				qualRate				= setTable.m_BlueRate;
			}
			else if( 3 == quality )
			{
				qualRate				= setTable.m_VioletRate;
			}
			else if( 4 == quality )
			{
				qualRate				= setTable.m_GoldenRate;
			}
		}

		// All six entries are rewritten on each call, so a later call with another quality
		// replaces the previous values.
		for( int i=0 ; i<6 ; ++i )
		{
			setsInfo.m_SetUpgradedBuffList[i].m_BuffType	= (GlobalDefine.eBuffType)setTable.m_EffInfoArray[i].m_Type;
			setsInfo.m_SetUpgradedBuffList[i].m_Value 		= (int)( setTable.m_EffInfoArray[i].m_Value * qualRate );
		}
	}
	
	/// <summary>
	/// Walks worn items and handles each distinct set once, at most three sets. It recomputes that
	/// set's bonus values from its current count and lowest quality, then adds or removes them.
	/// Callers use false before changing m_EquipmentList and true after.
	/// </summary>
	public void ResetSetBuffs( bool ifAddBuff )
	{
		int						currentSetNums;
		int						equipedSetItemNums,			equipedSetQual;
		
		SetsInfo				setsInfo;
		
		List<int>				calculatedSets			= new List<int>();
		for( int i=0 ; i<3 ; ++i )
		{
			calculatedSets.Add( -1 );
		}

		for( int i=0 ; i<m_EquipmentList.Count ; ++i )
		{
			EquipInfo			equipInfo				= m_EquipmentList[i];
			
			currentSetNums								= GetEquipedSetItemNumbersNQuality( equipInfo.m_SetID );
			
			equipedSetItemNums							= currentSetNums / 100;
			equipedSetQual								= currentSetNums % 100;
			
			for( int j=0; j<3 ; ++j )
			{
				if( -1 == calculatedSets[j] && equipInfo.m_SetID != calculatedSets[0] && equipInfo.m_SetID != calculatedSets[1] && equipInfo.m_SetID != calculatedSets[2] )
				{
					calculatedSets[j]					= equipInfo.m_SetID;
					
					setsInfo							= SingletonMonoBehaviour<TablesManager>.Instance.GetSetsInfoByID( (uint)equipInfo.m_SetID );

					SetupSetBuffs( setsInfo, equipedSetQual );
					
					if( -1 != currentSetNums )
					{
						if( ifAddBuff )
						{
							SetAddBuff( setsInfo, equipedSetItemNums );
						}
						else
						{
							SetRemoveBuff( setsInfo, equipedSetItemNums );
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reverses the 31–39 remap for server and table use. PartnerSelfDPSRate becomes the base
	/// slot's m_Data + 30, so m_Data 4 gives 34; other types pass through.
	/// </summary>
	public int	GetBuffType( int buffType, EquipInfo equipInfo, int buffID )
	{
		if( (int)GlobalDefine.eBuffType.PartnerSelfDPSRate == buffType )
		{
			buffType	= equipInfo.m_BaseBuffList[buffID].m_Data + 30;
		}
		
		return buffType;
	}
	
	/// <summary>
	/// Returns PartnerSelfDPSRate for 31–39 and preType unchanged otherwise. The data parameter is
	/// passed by value.
	/// </summary>
	public int	SetBuffType( int preType, int data )
	{
		// 排除BuffType = 16 具有数据段的情况
		// 31~39 为16添加Data扩展
		// 为了避免BuffType=16的情况被上一个BuffType覆盖掉(毕竟 1+20(回血对应的Data) ) = 21 = 玩家升级速度增加? 这是错的)，
		// 所以暂时把Data在编辑器中加30(也即直接取TABLE值) (策划同意, 因为现有Buff ID< 30)
		// 在生成Buff后判断 > 30， 取值之后再 type = 16
		int			retVal	= preType;
		
		if( 30 < preType && 40 > preType )
		{
			data			= ( preType % 30 );
			
			retVal			= (int)GlobalDefine.eBuffType.PartnerSelfDPSRate;
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Scans bag indexes below m_BackPackCapacity and returns the first empty one as a global
	/// position (index + MAX_SLOT), or -1 when all are taken.
	/// </summary>
	public int	GetFirstBackPackEmptySlot()
	{
		int		retSlot			= -1;
		
		for( int i=0 ; i<SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity ; i++ )
		{
			if( null == m_BagEquipmentList[i] )
			{
				retSlot			= i;
				
				break;
			}
		}
		
		if( -1 != retSlot )
		{
			retSlot				= retSlot + MAX_SLOT;
		}
		
		return retSlot;
	}
	
	/// <summary>
	/// Counts empty bag slots within m_BackPackCapacity; a full bag gives 0.
	/// </summary>
	public int	GetBackPackEmptySlots()
	{
		int		retSlots		= 0;
		
		for( int i=0 ; i<SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity ; i++ )
		{
			if( null == m_BagEquipmentList[i] )
			{
				retSlots++;
			}
		}
		
		return retSlots;
	}
}
