using System;
using System.Collections.Generic;

public class ShareManager
{
    public ShareManager(AuctionHolder holder, Data data)
    {
        _shareItem = holder.shareItem;
        _publicShareHolder = holder.publicShareHolder;
        _enemyShareHolder = holder.opponentShareHolder;

        SetData(data);
    }

    [Serializable]
    public class Data
    {
        public Data()
        {
        }

        public Data(Data old)
        {
            heroShares = old.heroShares;
            enemyShares = old.enemyShares;
        }

        public int heroShares;
        public int enemyShares;
    }
    
    private readonly QuestItemRef _shareItem;
    private Data _data;
    private readonly PersonRef _publicShareHolder;
    
    private readonly PersonRef _enemyShareHolder;
    
    public Data GetData()
    {
        return _data;
    }
    
    public void SetData(Data data)
    {
        _data = data;
    }
    
    public QuestItemRef ShareItem { get { return _shareItem; } }

    public int WalterShares()
    {
        int result = 0;
        var items = Game.player.HeroChest.Items;
        for (var i = 0; i < items.Count; i++)
        {
            var item = Game.itemManager.ItemById(items[i]);
            if (item != null)
            {
                if (item.BaseTypeID == _shareItem.itemTypeUID)
                {
                    result += item.Count;
                }
            }
        }
        return result;
    }

    public int EnemyShares() { return EnemyShareHolder().HasItemCount(_shareItem); }
    public int PublicShares() { return PublicShareHolder().HasItemCount(_shareItem); }

    public Person EnemyShareHolder() { return Game.personPool.PersonByRef(_enemyShareHolder); }
    public Person PublicShareHolder() { return Game.personPool.PersonByRef(_publicShareHolder); }

    #if CREATOR || DEVELOPMENT_BUILD
    public void DrawDebugInfo(UnityEngine.Rect pos)
    {
        int total = 0;

        UIHelper.CurrentGuiStyle = UIHelper.GUIStyleFontBold;
        UIHelper.CurrentGuiStyle.normal.textColor = UIHelper.clrCream;

        pos.x += 500;
        pos.y += 100;

        pos.width = 200;
        pos.height = 22;
        if (UnityEngine.GUI.Button(pos, "Share auction", UIHelper.GUIStyleButton))
        {
            if (Game.economyManager.auctionManager.AuctionList.Count > 0)
            {
                foreach (var auction in Game.economyManager.auctionManager.AuctionList)
                {
                    if (auction.Type == EAuctionType.Share)
                    {
                        UIManager.instance.AuctionDialog.Show(true, auction);
                    }
                }
            }
        }

        pos.y += 44;

        float temp = pos.x;

        List<Person> shareholderList = Game.personPool.PersonsOfGroup(Person.EGroup.Shareholder);
        foreach (Person shareholder in shareholderList)
        {
            pos.x = temp;
            bool hero = shareholder == Game.personPool.Hero();
            int count = hero ? WalterShares() : shareholder.HasItemCount(_shareItem);
            total += count;

            UIHelper.AlignmentRight(200);
            UIHelper.DrawLine(ref pos, shareholder.name, true);
            UIHelper.AlignmentRight(50);
            UIHelper.DrawLine(ref pos, count + "%", true);

            if (hero && PublicShares() > 0)
            {
                UnityEngine.Rect rect = new UnityEngine.Rect(pos);
                rect.x += 2;
                rect.width = 20;

                if (UnityEngine.GUI.Button(rect, "+"))
                {
                    Game.statisticManager.SetCheat(ECheatType.Shares);
                    QuestAction.MoveItemAction(PublicShareHolder().UID, Game.personPool.Hero().UID, ShareItem.itemTypeUID, 1).Action();
                }
            }

            if (hero && WalterShares() > 0)
            {
                UnityEngine.Rect rect = new UnityEngine.Rect(pos);
                rect.x += 24;
                rect.width = 20;

                if (UnityEngine.GUI.Button(rect, "-"))
                {
                    Game.statisticManager.SetCheat(ECheatType.Shares);
                    QuestAction.MoveItemAction(Game.personPool.Hero().UID, PublicShareHolder().UID, ShareItem.itemTypeUID, 1).Action();
                }
            }
            pos.y += 22;
        }

        pos.x = temp;
        pos.y += 10;
        
        UIHelper.AlignmentRight(200);
        UIHelper.DrawLine(ref pos, "Total", true);
        UIHelper.AlignmentRight(50);
        UIHelper.DrawLine(ref pos, total + "%", true);
        
        pos.y += 22;
    }
    #endif
}
