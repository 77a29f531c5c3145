/*
 * Builds curves from a context's curve data and tags each with a pool key derived from its parent
 * id. Keys are indexes into a static table of parent ids, so curves with the same non-negative
 * parent id share a key; Init resets the table.
 */
using UnityEngine;

public static class RailroadSegmentCurveFactory
{
  /// <summary>
  /// Index is the key, value the parent id; filled in order, up to maxParentIdsAmount entries.
  /// </summary>
  private static int[] curveParentIds = new int[ maxParentIdsAmount ];
  private const int maxParentIdsAmount = 50;
  private static int nextParentIdIndex = 0;

  public static void Init( )
  {
    nextParentIdIndex = 0;
    curveParentIds = new int[ maxParentIdsAmount ];
  }

  public static RailroadSegmentBaseCurve Create( RailroadCurveContext context, int parentId = -1, bool noKeyGeneration = false )
  {
    int parentKey = -1;
    if ( parentId >= 0 )
      for ( int i = 0, size = nextParentIdIndex; i < size; i++ )
        if ( parentId == curveParentIds[ i ] )
          parentKey = i;

    // A negative parent id is never looked up, so each such call takes a new key unless
    // noKeyGeneration is set, in which case the key stays -1.
    if ( parentKey < 0 && !noKeyGeneration )
    {
      curveParentIds[ nextParentIdIndex ] = parentId;
      parentKey = nextParentIdIndex++;
    }

    RailroadSegmentBaseCurve resultCurve = CreateCurve( context.CurvesData, context.CurveType );

    resultCurve.Key = parentKey;
    resultCurve.ViewUri = context.GetViewURI( 0 );

    return resultCurve;
  }

  private static RailroadSegmentBaseCurve CreateCurve(
      RailroadCurveData[] curvesData, ERailroadSegmentCurveType curveType, int curveId = 0 )
  {
    RailroadSegmentBaseCurve resultCurve = null;

    RailroadCurveData curveData = curvesData[ curveId ];

    switch ( curveType )
    {
      case ERailroadSegmentCurveType.Arc:
        resultCurve = new RailroadSegmentArcCurve( curveData.Radius, curveData.SectorAngle );
        break;

      case ERailroadSegmentCurveType.Line:
        resultCurve = new RailroadSegmentLineCurve( curveData.Length );
        break;

      case ERailroadSegmentCurveType.Point:
        resultCurve = new RailroadSegmentPointCurve( curveData.Length );
        break;

      case ERailroadSegmentCurveType.Composite:
        // Each entry of curvesData becomes one branch, built by a recursive call at its own index
        // with its own curve type.
        int count = curvesData.Length;
        float[] curvesAngles = new float[ count ];
        bool[] curvesFlips = new bool[ count ];
        RailroadSegmentBaseCurve[] curves = new RailroadSegmentBaseCurve[ count ];
        for ( int i = 0; i < count; i++ )
        {
          RailroadCurveData data = curvesData[ i ];
          curvesAngles[ i ] = data.ConnectionAngle;
          curvesFlips[ i ] = data.Flipped;
          curves[ i ] = CreateCurve( curvesData, data.CurveType, i );
        }
        resultCurve = new RailroadSegmentCompositeCurve( curves, curvesAngles, curvesFlips ); 
        break;
    }
    return resultCurve;
  }
}
