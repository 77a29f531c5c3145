/*
 * Quest item model whose type is always QuestItem and whose item info list is always empty. Its
 * factory builds items only from a context together with save data. The context-only overload
 * throws.
 */
using UnityEngine;
using System.Collections.Generic;


public class QuestItem : Item< QuestItemContext, QuestItem > {

    // const override
    public override EItemType Type {
        get { return EItemType.QuestItem; }
    }

    protected override QuestItem InitWithContext( QuestItemContext context ) {
        InitItem( context );
        return this;
    }

    protected override List< ItemInfo > GetItemInfoInternal() {
        return new List< ItemInfo >();
    }

    //////////////////////////////////////// Factory
    public new class Factory : BaseFactory< QuestItem, QuestItemView, QuestItemController, QuestItemContext, QuestItemHolder, Factory > {

        protected override QuestItem InternalCreateModel( QuestItemContext context ) {
            // Any call to this overload fails at runtime.
            throw new System.NotImplementedException("CreateModel(QuestItemContext context) is deprecated. Use CreateModel(QuestItemContext context, int ID)");
        }

        protected override QuestItem InternalCreateModel( QuestItemContext context, ItemSaveData saveData ) {
            var item = new QuestItem();
            // Context setup runs before save-data modifiers are applied, so the modifiers act on
            // an initialised item.
            item.InitWithContextMain( context );
            item.ApplyModifiers( saveData );

            return item;
        }
    }
}
