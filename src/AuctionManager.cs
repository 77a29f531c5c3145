/*
 * Owns the list of running auctions and schedules new ones. Update is meant to be called
 * repeatedly: it first finishes auctions whose time is up and then, once the game date reaches
 * NextCompanyAuctionDate or NextShareAuctionDate, creates a random company or share auction and
 * pushes that date forward by a span from the AuctionHolder. The Direct methods build auctions on
 * request with given parameters. Data carries the list and both dates through saving and loading,
 * and every auction is stored as an AuctionCompanyModifier whatever its type. The holder is loaded
 * once from a prefab and cached in a static field shared by all instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zallelia.Dbtool.Client;


public class AuctionManager
{
    [Serializable]
    public class Data
    {
        /// <summary>
        /// Despite its name, this list also holds share auctions; each modifier's type field tells
        /// them apart.
        /// </summary>
        public List<AuctionCompanyModifier> companyAuctionList;
        public DateTime nextCompanyAuctionDate;
        public DateTime nextShareAuctionDate;


        public Data()
        {

        }

        /// <summary>
        /// The list is new, but the modifiers are the same objects, not copies;
        /// other.companyAuctionList must not be null.
        /// </summary>
        public Data( Data other )
        {
            this.companyAuctionList = new List<AuctionCompanyModifier>();
            foreach ( var v in other.companyAuctionList )
            {
                this.companyAuctionList.Add( v );
            }
            this.nextCompanyAuctionDate = other.nextCompanyAuctionDate;
            this.nextShareAuctionDate = other.nextShareAuctionDate;
        }
    }

    /// <summary>
    /// Filled on the first read of Holder and never reset, so every AuctionManager uses the same
    /// holder.
    /// </summary>
    private static AuctionHolder _holder;
    private readonly WhatKey realEstateAuctionEnabledKey = new CustomWhatKey( "RealEstateAuctions" );
    private readonly WhatKey shareAuctionEnabledKey = new CustomWhatKey( "ShareAuctions" );

    public List<AuctionBase> AuctionList { get; private set; }
    public DateTime NextCompanyAuctionDate { get; private set; }
    public DateTime NextShareAuctionDate { get; private set; }


    public AuctionManager()
    {
        AuctionList = new List<AuctionBase>();
    }

    public void Remove( AuctionBase auction )
    {
        AuctionList.Remove( auction );
    }

    public AuctionBase GetAuctionByGuid(string sguid)
    {
        // Returns the first match, or null when no auction has this sguid.
        return AuctionList.Find(x => x.sguid == sguid);
    }

    public List<AuctionBase> GetAuctionListInTown( int id )
    {
        return AuctionList.FindAll( x => x.TownId == id );
    }


    private void TryCreateAuctionShare()
    {
        DateTime currentDate = Game.timeLine.Date;

        // Before the scheduled date this returns at once, so calling it on every update costs
        // little.
        if ( currentDate < NextShareAuctionDate )
        {
            return;
        }

        // The next date is advanced before the feature and sandbox checks. A disabled slot is
        // therefore skipped until the next date, not retried on every update.
        NextShareAuctionDate = currentDate + Holder.GetNextShareAuctionTimeSpan();


        if ( !Game.featureManager.FeatureValue( shareAuctionEnabledKey, true ) || Game.Instance.IsSandBox )
        {
            return;
        }

        var auction = CreateShareAuction();
        if ( auction != null )
        {
            AuctionList.Add( auction );
            Game.historyEventManager.AddAuction( auction );
        }
    }

    /// <summary>
    /// When refActions is given, the entries are appended to the caller's own set. A win moves
    /// shareCount share items from the public holder to the hero; a loss moves them to the enemy
    /// holder.
    /// </summary>
    private ActionSet _prepareActionSet(int shareCount, ActionSet refActions = null)
    {
        var actions = refActions ?? new ActionSet();
        var shareManager = Game.economyManager.shareManager;
        actions.successActions.Add(QuestAction.MoveItemAction(shareManager.PublicShareHolder().UID, Game.personPool.Hero().UID, shareManager.ShareItem.itemTypeUID, shareCount));
        actions.failActions.Add(QuestAction.MoveItemAction(shareManager.PublicShareHolder().UID, shareManager.EnemyShareHolder().UID, shareManager.ShareItem.itemTypeUID, shareCount));
        return actions;
    }

    public void DirectlyCreateShareAuction( int sharesInLot, float durationDays, string townName, ActionSet actions = null )
    {
        int publicShares = Game.economyManager.shareManager.PublicShares();
        if ( publicShares == 0 )
        {
            Debug.LogError("No shares available");
            return;
        }

        // Caps the lot at the shares still public: asking for 5 with 3 public gives a lot of 3.
        int shareCount = publicShares > sharesInLot ? sharesInLot : publicShares;

        // Starts at the current moment, without the midnight truncation that scheduled auctions
        // get.
        DateTime dateTime = Game.timeLine.Date;
        DateTime finishTime = dateTime + TimeSpan.FromDays( durationDays );

        var auction = new AuctionShare( dateTime, finishTime, shareCount, townName,
                _prepareActionSet(shareCount, actions)
            );
        AuctionList.Add( auction );
        Game.historyEventManager.AddAuction( auction );
    }


    private void TryCreateAuctionCompany()
    {
        DateTime currentDate = Game.timeLine.Date;

        if ( currentDate < NextCompanyAuctionDate )
        {
            return;
        }

        var span = Holder.GetNextCompanyAuctionTimeSpan();
        NextCompanyAuctionDate = currentDate + span;

        if ( !Game.featureManager.FeatureValue( realEstateAuctionEnabledKey, true ) )
        {
            return;
        }

        var auction = CreateAuctionCompany();
        if ( auction != null )
        {
            AuctionList.Add( auction );
            Game.historyEventManager.AddAuction( auction );
        }
    }


    public void Update()
    {
        // Finished auctions are handled before new ones are created, so a single update can expire
        // one auction and open the next.
        RemoveFinishedAuctions();

        TryCreateAuctionCompany();
        TryCreateAuctionShare();
    }


    private void RemoveFinishedAuctions()
    {
        bool anyFinished = false;
        // This first pass avoids copying the list on the common update where nothing has ended.
        foreach ( var auction in AuctionList )
        {
            if ( auction.IsFinished )
            {
                anyFinished = true;
                break;
            }
        }

        if ( !anyFinished )
        {
            return;
        }

        // The loop walks a copy so it stays valid if Finish changes AuctionList. Each finished
        // auction gets the Idle state and a zero price.
        var auctionsCopy = new List<AuctionBase>( AuctionList );
        foreach ( var auction in auctionsCopy )
        {
            if ( auction.IsFinished )
            {
                auction.Finish( NUAuction.EState.Idle, 0.0f );
            }
        }
    }


    private AuctionShare CreateShareAuction()
    {
        // Both ends are truncated to midnight; the finish is truncated after the holder's duration
        // is added.
        DateTime startDate = Game.timeLine.Date.Set0h0m0s0ms( );
        DateTime finishDate = startDate + Holder.GetShareAucionDuration();
        finishDate = finishDate.Set0h0m0s0ms( );

        int publicShares = Game.economyManager.shareManager.PublicShares();
        if (publicShares == 0)
        {
            Debug.LogError("No shares available");
            return null;
        }
        int packet = Holder.ShareInLot;
        int shareCount = publicShares > packet ? packet : publicShares;

        return new AuctionShare( startDate, finishDate, shareCount, null, _prepareActionSet( shareCount ) );
    }

    public void RemoveShareAuctions()
    {
        // Matches are collected first because removing while enumerating AuctionList would break
        // the loop. Each removal also drops the auction's history event.
        var shareAuctions = new List<AuctionBase>();
        foreach ( var auction in AuctionList )
        {
            if ( auction.Type == EAuctionType.Share )
            {
                shareAuctions.Add( auction );
            }
        }
        foreach ( var auction in shareAuctions )
        {
            Remove( auction );
            Game.historyEventManager.RemoveAuctionEvent( auction );
        }
    }



    public AuctionCompany DirectlyCreateCompanyAuction( EStationCompanyType companyType, float durationDays
        , TownRef townRef, int radius
        , ActionSet actions = null
        )
    {
        int townId = townRef.TownId;
        
        // When no town lies within the radius, the method logs an error and returns null without
        // creating anything.
        var towns = Game.wmNodeManager.TownsByRadius( townId, radius, radius );
        if ( towns.Count == 0 )
        {
            Debug.LogError("Could bot create Company Auction: no town");
            return null;
        }

        // The requested town only centres the search; the auction goes to a random town from that
        // set.
        townId = towns[ Game.random.Range( 0, towns.Count ) ];

        var town = Game.wmNodeManager.GetTown( townId );
        var economy = town.Economy;
        if ( economy == null )
        {
            Debug.LogError("Could bot create Company Auction: no economy in town");
            return null;
        }



        // Only a business of the requested type that the player does not own qualifies. If none
        // exists, a new one is built and added to the town's economy so Company can find it later.
        // Product types start with zero goods; service types get a context.
        var stationCompany = economy.StationCompanyList.Find( stationCompany2 => stationCompany2.Type == companyType && !stationCompany2.IsOwnedByPlayer );
        if ( stationCompany == null )
        {
            // create company
            if ( StationCompany.IsProductCompany( companyType ) )
            {
                EconomyGoods goods = new EconomyGoods();
                goods.type = StationCompany.GetGoodsType( companyType );
                goods.Quantity = 0;

                stationCompany = new StationCompany( companyType, goods, economy );
            }
            else
            {
                StationCompanyContext context = StationCompany.GetContext( companyType );
                stationCompany = new StationCompany( companyType, context, economy );
            }

            economy.StationCompanyList.Add( stationCompany );
        }



        DateTime dateTime = Game.timeLine.Date;
        DateTime finishTime = dateTime + TimeSpan.FromDays( durationDays );
        AuctionCompany auction = new AuctionCompany( dateTime, finishTime, stationCompany, townId, Holder
            , actions );
        AuctionList.Add( auction );
        Game.historyEventManager.AddAuction( auction );
        return auction;
    }


    /// <summary>
    /// Every business in an enabled town economy that reports CanUseInAuction becomes a candidate.
    /// It is paired with its town's ParentId, which becomes the auction's TownId. Returns null when
    /// there are no candidates.
    /// </summary>
    private AuctionCompany CreateAuctionCompany()
    {
        var candidates = new List<Tuple<StationCompany, int>>();

        var townList = Game.wmNodeManager.TownList;
        foreach ( var town in townList )
        {
            if ( !town.Economy.IsEnable )
            {
                continue;
            }
            foreach ( var stationCompany in town.Economy.StationCompanyList )
            {
                if ( stationCompany.CanUseInAuction )
                {
                    candidates.Add( new Tuple<StationCompany, int>( stationCompany, town.ParentId ) );
                }
            }
        }

        if ( candidates.Count == 0 )
        {
            return null;
        }

        Tuple<StationCompany, int> tuple = candidates[ Game.random.Range( 0, candidates.Count ) ];
        if ( tuple.First == null )
        {
            return null;
        }

        DateTime startDate = Game.timeLine.Date.Set0h0m0s0ms( );
        DateTime finishDate = startDate + Holder.GetCompanyAucionDuration( );
        finishDate = finishDate.Set0h0m0s0ms( );

        return new AuctionCompany( startDate, finishDate, tuple.First, tuple.Second, Holder );
    }


    #region Serialization
    public static Data GetInitData()
    {
        Data data = new Data();
        data.companyAuctionList = new List<AuctionCompanyModifier>();
        // The first auctions of a new game come after fixed offsets from the timeline's start
        // date, not immediately.
        data.nextCompanyAuctionDate = GameTimeLine.startDate + Holder.timeOffsetFirstAuction.SystemTimeSpan;
        data.nextShareAuctionDate = GameTimeLine.startDate + Holder.timeOffsetFirstShareAuction.SystemTimeSpan;
        return data;
    }


    public Data GetSaveData()
    {
        Data data = new Data();
        data.companyAuctionList = new List<AuctionCompanyModifier>();
        foreach ( var auction in AuctionList )
        {
            // Share auctions go through the same modifier type; their type field lets Load tell
            // them apart.
            var companyAuctionModifier = new AuctionCompanyModifier(auction);
            data.companyAuctionList.Add( companyAuctionModifier );
        }
        data.nextCompanyAuctionDate = NextCompanyAuctionDate;
        data.nextShareAuctionDate = NextShareAuctionDate;
        return data;
    }


    public void Load( Data data )
    {
        // A null save leaves the current list and dates untouched.
        if ( data == null )
        {
            return;
        }

        AuctionList = new List<AuctionBase>();
        foreach ( var auctionModifier in data.companyAuctionList )
        {
            // Modifiers whose type matches neither case are dropped.
            switch ( auctionModifier.type )
            {
                case EAuctionType.Company:
                    AuctionList.Add(new AuctionCompany(auctionModifier));
                    break;

                case EAuctionType.Share:
                    AuctionList.Add( new AuctionShare( auctionModifier ) );
                    break;
            }
        }
        NextCompanyAuctionDate = data.nextCompanyAuctionDate;
        NextShareAuctionDate = data.nextShareAuctionDate;
    }
    #endregion


    public static AuctionHolder Holder
    {
        get
        {
            // Reads the AuctionHolder component from the prefab only on first access.
            return _holder ?? (_holder = SpecialModifiersGUI.Context.PrefAuctinHolder.GetComponent<AuctionHolder>());
        }
    }

}
