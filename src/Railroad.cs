/*
 * Builds a track as linked RailroadSegment objects hanging off a root segment and moves objects
 * along it. Initialization creates each segment from its context, links it to a chosen previous
 * segment and path index, and numbers it by insertion order. Movement works on each object's
 * RailroadMovementData: AdvanceAlgorithm walks a distance across segment boundaries, and Advance
 * runs it for the object's front, rear and middle, then derives a facing direction and passes it
 * to the object. Unbound objects (RailroadId -1) are bound to the first added segment on their
 * first advance, so a segment must exist before anything moves.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Модель железной дороги.
/// </summary>
public class Railroad : TypedModel<RailroadContext, Railroad>
{
    #region Static Protected Fields

    /// <summary>
    /// Дельта.
    /// </summary>
    private const float Delta = 0.0001f;

    /// <summary>
    /// Максимально допустимое кол-во шагов при перемещении.
    /// </summary>
    private const int MaxCounter = 80;

    #endregion
    #region Protected Fields

    /// <summary>
    /// Массив сегментов железных дорог.
    /// </summary>
    private readonly List<RailroadSegment> _segments = new List<RailroadSegment>();

    #endregion
    #region Static Properties

	/// <summary>
	/// Смещение высоты железной дороги.
	/// </summary>
    public static float RailroadYOffset
    {
        // Static, so it holds the defaultY of whichever railroad was initialized last.
        get; private set;
    }

    #endregion
    #region Properties

	/// <summary>
	/// Флаг закольцованности железной дороги.
	/// </summary>
    public bool Looped
    {
        get; set;
    }

    /// <summary>
    /// Корневой сегмент.
    /// </summary>
    public RailroadSegment RootSegment
    {
        get; set;
    }

    /// <summary>
    /// Последнее смещение.
    /// </summary>
    public Vector3 LastRailroadOffset
    {
        get; protected set;
    }

    /// <summary>
    /// Индексатор сегментов по порядку подключения.
    /// </summary>
    /// <param name="i"></param>
    /// <returns></returns>
    public RailroadSegment this[int i] { get { return _segments[i]; } }

    /// <summary>
    /// Кол-во сегментов.
    /// </summary>
    public int Count
    {
        get { return _segments.Count; }
    }

    #endregion

    protected Railroad()
    {
        // The root segment is a fixed straight placeholder that AddSegment uses as the previous
        // segment when none is given; it is never stored in _segments.
        RootSegment = new RailroadSegment(0, new RailroadSegmentPointCurve(0), false, new Color(), ERailroadSegmentKind.Straight, 120f);
        LastRailroadOffset = Vector3.zero;
        Id = 0;
    }

    /// <summary>
    /// Добавляет новый сегмент железной дороги, имея ссылку на предыдущий.
    /// </summary>
    /// <param name="segment">The segment.</param>
    /// <param name="previous">Предыдущий сегмент</param>
    /// <param name="pathIndex"></param>
    /// <returns></returns>
    public int AddSegment(RailroadSegment segment, RailroadSegment previous = null, int pathIndex = 0)
    {
        if (previous == null)
        {
            previous = RootSegment;
        }

        _segments.Add(segment);
        // The Id is the segment's index in _segments, which is why the indexer and the
        // RearSegmentId lookups can use it directly; e.g. the third segment added gets Id 2.
        var segmentId = segment.Id = _segments.Count - 1;

        // Both directions of the link use the same pathIndex slot.
        previous.SetNext(segment, pathIndex);
        segment.SetPrevious(previous, pathIndex);

        return segmentId;
    }

    protected override Railroad InitWithContext(RailroadContext context)
    {
        Looped = context.looped;
        Vector3 position = Position;
        position.y = context.defaultY;
        RailroadYOffset = context.defaultY;
        Position = position;

        // Segments are built in array order; each built segment is written back into its context,
        // so later entries can name it as their previous segment by array index.
        var segmentContexts = context.railroadSegments;

        if (segmentContexts != null)
        {
            // Carried across iterations: unless an entry lists a previous segment, it attaches to
            // the segment built just before it, or to the root for the first one.
            RailroadSegment previous = null;

            for (int i0 = 0, iCount = segmentContexts.Length; i0 < iCount; i0++ )
            {
                var segmentContext = segmentContexts[i0];

                var segmentPrevIndices = segmentContext.previousSegment;
                int defaultIndex;
                var curveContext       = segmentContext.GetRailroadCurveContext(out defaultIndex);

                if (curveContext != null)
                {
                    int segmentIndex       = 0;
                    var curve              = RailroadSegmentCurveFactory.Create(curveContext, defaultIndex, false);
                    var segment            = segmentContext.segment = new RailroadSegment(segmentContext.connectionAngle, curve,
                                                                                                  segmentContext.flipped,
                                                                                                  segmentContext.environmentColor,
                                                                                                  segmentContext.kind,
                                                                                                  segmentContext.speedLimit);
                    // OriginId keeps the index in the context array; it differs from Id once an
                    // entry without a curve has been skipped, e.g. if entry 1 is skipped, entry 2
                    // gets Id 1 and OriginId 2.
                    segment.OriginId       = i0;
                    segment.NextPathIndex  = segmentContext.defaultPathIndex;

                    if (segmentPrevIndices != null && segmentPrevIndices.Length > 0)
                    {
                        for (int i1 = 0, jCount = segmentPrevIndices.Length; i1 < jCount; i1++ )
                        {
                            // When several indices are valid the last non-negative one wins, and
                            // its position in the list becomes the path index; e.g.
                            // previousSegment {-1, 4} links to entry 4 on path 1.
                            int j = segmentPrevIndices[i1];

                            if (j >= 0)
                            {
                                previous     = segmentContexts[j].segment;
                                segmentIndex = i1;
                            }
                        }
                    }

                    AddSegment(segment, previous, segmentIndex);
                    previous = segment;
                }
                else
                {
                    // Entries without a curve template get no segment, are not added and do not
                    // change previous.
                    Debug.LogWarning("Assign railroad curve template for a railroad segment for element " + i0);
                }
            }
        }

        return this;
    }

    #region Static methods

    /// <summary>
    /// Divides the -offset- to some numbers to form a smooth transition between path segments.
    /// The divided numbers more as path segment is smaller. The less as path segment is bigger. 
    /// </summary>
    /// <param name="offset">The initial offset.</param>
    /// <param name="inOutData">The input/output data.</param>
    /// <returns>The left offset after transition.</returns>
    private static float AdvanceAlgorithm(float offset, ref InternalDataObject inOutData)
    {
        // Counts loop passes; each pass crosses at most one segment boundary, so MaxCounter bounds
        // how many segments one call can cross.
        int counter = 0;
        Vector3 position = inOutData.position;      // кэшируем текущею позицию
        RailroadSegment segment = inOutData.segment;
        RailroadSegment nextSegment = segment;
        float passedForSegment  = inOutData.passedForSegment;
        bool isFuture = MathHelper.AreFloatsEqual(offset, 0);

        var outPosition = position;

        do
        {
            counter++;

            if (offset >= 0)
            {
                // Forward step: take whichever is smaller, what is left of the current segment or
                // the whole offset. E.g. a segment 10 long with 8 passed and offset 5: move 2,
                // switch to the next segment with passed 0, then move the remaining 3 there and
                // stop with offset 0.
                float remainedForSegment = segment.Length - passedForSegment;
                float localOffset = remainedForSegment > offset ? offset : remainedForSegment;
               
                segment.Advance(localOffset, ref position, out outPosition);
                position            = outPosition;
                passedForSegment   += localOffset;
                offset             -= localOffset;
                remainedForSegment -= localOffset;

                // At the end of the track Next is null, which ends the loop with the rest of the
                // offset unspent and passedForSegment equal to the segment length.
                if (remainedForSegment <= 0f)
                {
                    nextSegment = segment.Next;

                    if (nextSegment != null)
                    {
                        segment = nextSegment;
                        passedForSegment = 0f;
                    }
                }

                isFuture = offset <= 0f;
            }

            if (offset < 0)
            {
                // Backward movement is limited to what has been passed on the current segment. Any
                // extra is carried onto Previous in a later loop pass.
                float localOffset = passedForSegment > -offset ? offset : -passedForSegment;

                // E.g. passed 3 and offset -5: move -3 to the segment start, then continue on
                // Previous from its far end with offset -2.
                segment.Advance(localOffset, ref position, out outPosition);
                position          = outPosition;
                passedForSegment += localOffset;
                offset           -= localOffset;

                // The root placeholder (Id -1) is not part of the track, so the object stops at the
                // track start like at its end, with the offset left over.
                if (passedForSegment <= 0f)
                {
                    nextSegment        = segment.Previous != null && segment.Previous.Id != -1 ? segment.Previous : null;
                    if(nextSegment != null)
                    {
                        segment          = nextSegment;
                        passedForSegment = nextSegment.Length;
                    }
                }

                isFuture = offset >= 0;
            }
        } while (!isFuture && (nextSegment != null && counter < MaxCounter));
        

        // Reaching the pass limit is logged; the position and segment reached so far are still
        // written back.
        if(counter >= MaxCounter)
        {
            Debug.LogError("Railroad's slots counter was exceeded");
        }

        inOutData.position          = outPosition;
        inOutData.passedForSegment  = passedForSegment;
        inOutData.segment           = segment;

        return offset; // left after transition
    }

    #endregion

    /// <summary>
    /// Вычисление перемещения для указанного железнодорожного объекта
    /// </summary>
    /// <param name="offset">The offset.</param>
    /// <param name="movableObject">The movable object.</param>
    /// <param name="offsetRailroadPosition">Flag to offset railroad position or not</param>
    /// <returns></returns>
    public float Advance(float offset, IRailroadMovable movableObject, bool offsetRailroadPosition = false, bool init = false)
    {
        // The rear position, the rear segment and the distance passed on it are the reference from
        // which the front, rear and middle are recomputed on each call.
        RailroadMovementData data = movableObject.Data; // data unit

        // Handle railroad initial position for moveble object
        if (data.RailroadId == -1)
        {
            // The first advance of an unbound object binds it to this railroad and to the first
            // added segment; this relies on at least one segment having been added.
            data.RailroadId    = Id;                               // связываем Carriage с конкретным RailroadCar`ом
            data.RearSegmentId = RootSegment.Next.Id;    // первый для движения
        }

        Vector3 position      = data.RailroadPosition;             // кэшируем текущею позицию
        Vector3 pos0          = data.RailroadRearPosition;         // RailroadRearPosition - задняя часть машинки
        Vector3 pos1          = data.RailroadFrontPosition;        // RailroadFrontPosition - передняя часть машинки
        float offsetPreLength = offset;                            // смещаем точку просчета средней по длине машинки

        var segment = _segments[data.RearSegmentId];
        var railroadLength = movableObject.Length;
        InternalDataObject frontData;
        InternalDataObject rearData;

        // InternalDataObject is a struct, so the chained assignment gives front and rear
        // independent copies that start from the rear position.
        frontData    = rearData = new InternalDataObject()
        {
            position          = pos0,
            segment           = segment,
            passedForSegment  = data.PassedForCurrentSegment
        };

        // Передняя часть
        float offLeft1   = AdvanceAlgorithm(offsetPreLength + railroadLength, ref frontData);

        // The front is moved by the offset plus the object's length from the rear. If it cannot go
        // that far, the shortfall is taken off the rear's offset so the object keeps its length;
        // e.g. offset 5 with a shortfall of 2 moves the rear by 3.
        if (MathHelper.AreFloatsNotEqual(offLeft1, 0f))
        {
            offsetPreLength -= offLeft1;
        }

        Vector3 vec1     = frontData.position;
        data.RailroadFrontPosition = vec1;

        if (frontData.segment != null)
        {
            data.FrontSegmentId        = frontData.segment.Id;
        }

        // Задняя часть
        float offLeft0   = AdvanceAlgorithm(offsetPreLength, ref rearData);

        // The rear result is what persists between calls: RearSegmentId and
        // PassedForCurrentSegment become the starting point of the next advance.
        Vector3 vec0     = rearData.position;
        data.RailroadRearPosition = vec0;

        if (rearData.segment != null)
        {
            data.RearSegmentId        = rearData.segment.Id;
        }

        data.PassedForCurrentSegment = rearData.passedForSegment;

        // Cредняя точка
        float offLeftMid = railroadLength / 2;

        // The middle is found by advancing the updated rear state by half the length; this happens
        // after the persisted rear values were saved, and its leftover is ignored.
        AdvanceAlgorithm(offLeftMid, ref rearData);

        Vector3 vecMid   = rearData.position;
        data.RailroadPosition     = vecMid;

        if (rearData.segment != null)
        {
            data.SegmentId            = rearData.segment.Id;
        }

        // Находим смещение
        float origBog    = offsetPreLength - offLeft0;
        // origBog is the distance the rear actually moved, the requested offset minus its
        // leftover; rMovP is how far the middle point moved in space.
        Vector3 rMovP    = vecMid - position;

        Vector3 vecOr    = Vector3.zero,
                vecInvOr = Vector3.zero,
                vec3     = Vector3.zero,
                dir      = DefaultConstants.RailroadDirection;

        // offLeftMid is never reduced, so this branch is taken only for objects of zero or
        // negative length. Those take their direction from the summed displacement of rear, middle
        // and front, flipped when moving backward so that it still points forward along the track.
        if (offLeftMid <= 0f)
        {
            if (origBog > Delta)
            {
                vecOr            =
                    data.RailroadFrontVector = vec1 - pos1;

                vec3             = rMovP;

                vecInvOr         =
                    data.RailroadRearVector = vec0 - pos0;

                data.RailroadVector      = vecMid - position;
            }
            else if (origBog < -Delta)
            {
                vecOr            =
                    data.RailroadFrontVector = pos1 - vec1;

                vec3             = -rMovP;

                vecInvOr         =
                    data.RailroadRearVector = pos0 - vec0;

                data.RailroadVector = position - vecMid;
            }

            if (!Mathf.Approximately(origBog, 0))
            {
                vec3 = vecInvOr + vec3 + vecOr;
                dir = vec3.normalized;
            }
        }
        else
        {
            // Objects with a length face from their rear point to their front point, whichever way
            // they moved.
            data.RailroadRearVector  = vec0 - pos0;
            data.RailroadFrontVector = vec1 - pos1;
            data.RailroadVector      = vecMid - position;

            Vector3 distVec = data.RailroadFrontPosition - data.RailroadRearPosition;
            dir = distVec.normalized;

        }

        // RailroadOffset accumulates the signed distance the rear actually travelled, over all
        // calls.
        data.RailroadOffset += origBog;

        // Смещение положения всего полотна для того чтобы определить направление движения состава.
        Vector3 posDel = Vector3.zero;
        // With offsetRailroadPosition the track itself is shifted back by the middle point's
        // displacement, and that shift is kept in LastRailroadOffset; otherwise posDel stays zero.
        if (offsetRailroadPosition)
        {
            posDel = LastRailroadOffset = vecMid - position;
            Position -= posDel;
        }

        movableObject.ApplyMovement(ref dir, ref posDel, init);

        // Returns the combined leftover of front and rear, which is zero when the full offset fit
        // on the track.
        return offLeft0 + offLeft1;
    }

    /// <summary>
    /// Вычисление перемещения для набора железнодорожного объекта
    /// </summary>
    /// <param name="offset"></param>
    /// <param name="containable"></param>
    /// <param name="offsetRailroadPosition"></param>
    /// <returns></returns>
    public float Advance(float offset, IRailroadMovableObjectsContainable containable, bool offsetRailroadPosition = false)
    {
        float offLeft    = offset;
        int count = containable.Count;

        if (count > 0)
        {
            // Only the first object may shift the track, and only its leftover is returned; every
            // object is advanced by the same offset.
            offLeft = Advance(offset, containable[0], offsetRailroadPosition);

            for (int i = 1; i < count; i++)
            {
                Advance(offset, containable[i]);
            }
        }

        return offLeft;
    }

    /// <summary>
    /// Initializes a moveble object relative to other object
    /// </summary>
    /// <param name="toInit"></param>
    /// <param name="rletaiveTo"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    public float InitMovableObjectRelativeTo(IRailroadMovable toInit, IRailroadMovable rletaiveTo, float offset)
    {
        var initMovementData    = toInit.Data;
        var relativeMovementData = rletaiveTo.Data;

        // Copies the reference object's railroad, rear segment, rear position and passed distance,
        // so the advance below starts where that object's rear is.
        initMovementData.RailroadId                 = relativeMovementData.RailroadId;
        initMovementData.RearSegmentId              = relativeMovementData.RearSegmentId;
        initMovementData.RailroadRearPosition       = relativeMovementData.RailroadRearPosition;
        initMovementData.PassedForCurrentSegment    = relativeMovementData.PassedForCurrentSegment;

        return Advance(offset, toInit, false, true);
    }

    public void InitMovableObjects(IRailroadMovableObjectsContainable containable, bool addMovableHead = false, float defaultOffset = 0f)
    {
        float objGap    = containable.ObjectGap;
        float currentOffset = defaultOffset;
        int count = containable.Count;

        // Placement runs from the last object to the first, each one further along than the one
        // before by its length plus the gap. E.g. with default offset 0, lengths 10 and gap 2,
        // three objects are placed at 0, 12 and 24, so index 0 ends up in front.
        for (int i = count - 1; i >= 0; i--)
        {
            var obj     = containable[i];

            Advance(currentOffset, obj, false, true);

            currentOffset += obj.Length + objGap;
        }

        // Optionally, every object after the first gets the first one as its MovableHead.
        if (addMovableHead && count > 0)
        {
            var firstObj = containable[0];

            for (int i = 1; i < count; i++ )
            {
                containable[i].MovableHead = firstObj;
            }
        }

        containable.OnInitAccomplished();
    }

    #region Factories

    /// <summary>
    /// The Railroad's factory.
    /// </summary>
    public class Factory : BaseFactory<Railroad, RailroadView, RailroadController, RailroadContext, RailroadHolder, Factory>
    {
       protected override Railroad InternalCreateModel(RailroadContext context)
       {
            return new Railroad().InitWithContextMain(context);
       }
    }

    #endregion
    #region InternalDataObject

    /// <summary>
    /// Cursor that AdvanceAlgorithm reads and updates by ref: a point, the segment it lies on, and
    /// the distance passed along that segment.
    /// </summary>
    private struct InternalDataObject
    {
        public Vector3 position;
        public RailroadSegment segment;
        public float passedForSegment;
    }

    #endregion
}
