/*
 * Keeps an ordered list of quest checks and reduces it to one boolean, plus a combined coloured
 * text. The copy constructor deep-copies each check, so changing the copy leaves the source list
 * untouched. IsOk folds the results strictly left to right with no operator precedence: the first
 * check seeds the result, and each later check joins it by its own operation. An empty list yields
 * emptyValue instead.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class QuestCheckList {
    public List<QuestCheck> checkList;
    public bool emptyValue = true;

    public QuestCheckList() {
        emptyValue = true;
        checkList = new List<QuestCheck>();
    }

    /// <summary>
    /// A null source, or a source whose list is null, gives an empty list; emptyValue is copied
    /// only when the source is not null.
    /// </summary>
    public QuestCheckList( QuestCheckList other ) {
        checkList = new List<QuestCheck>();
        if ( other != null ) {
            emptyValue = other.emptyValue;
            if ( other.checkList != null )
                for ( int i = 0, count = other.checkList.Count; i < count; ++i ) {
                    var check = other.checkList[ i ];
                    checkList.Add( new QuestCheck( check ) );
                }
        }
    }

    public bool IsOk {
        get {
            if ( IsEmpty )
                return emptyValue;
            bool OK = true;
            bool first = true;
            for ( var i = 0; i != checkList.Count; ++i ) {
                var item = checkList[ i ];

                var itemOk = item.IsOk;

                // The first item's operation is ignored. Example: [true, false with Or, false with
                // And] gives true, then true, then false.
                if ( first ) {
                    first = false;
                    OK = itemOk;
                } else
                    switch ( item.operation ) {
                        case QuestCheck.BoolOperation.Or:
                            OK |= itemOk;
                            break;
                        // Any operation other than Or is treated as And.
                        default:
                            OK &= itemOk;
                            break;
                    }
            }
            return OK;
        }
    }

    public bool IsEmpty {
        get { return checkList.Count == 0; }
    }

    public string Text( string regular = "#111111",
        string needed = "#440000",
        string completed = "#004400" ) {
        string res = string.Empty;

        for ( int i = 0; i < checkList.Count; i++ ) {
            var item = checkList[ i ];
            var line = item.Text( regular, needed, completed );
            // Items returning null add nothing to the result.
            if ( line == null )
                continue;
            // Whether a newline follows depends on the item's index, not on whether any later item
            // produced a line.
            res += line + ( i < checkList.Count - 1 ? "\n" : string.Empty );
        }
        return res;
    }
}
