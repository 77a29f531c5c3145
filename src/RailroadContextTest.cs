/*
 * NUnit tests for railroad segment contexts. A track is a tree of RailroadSegmentContext objects
 * linked two ways: object arrays (previousSegmentTree, nextSegmentTree) and parallel index arrays
 * (previousSegment, nextSegment) that point into the context's railroadSegments array. The tests
 * build the tree with SetNext, Glue, Push, Merge and Delete, convert it between tree and array
 * form, and turn it into a Railroad model through the factory. Test methods make fixtures with
 * CreateRailroadSegmentContext and CreateRailoradContextWithSegment, then pass the result to
 * static Check helpers that walk the links and assert. Many tests are chained, with later steps
 * reusing segments and contexts changed by earlier ones, so reordering calls changes the tree
 * under test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TestTools;
using NUnit.Framework;

[TestFixture]
public class RailroadContextTest : BaseTest
{
    public RailroadContextTest() { }

    /// <summary>
    /// Runs before every test: the base fixture setup runs first, then the random seed is fixed.
    /// </summary>
    [SetUp]
    override public void SetupTest()
    {
        base.SetupTest();

        // Fixing the seed makes UnityEngine.Random.Range return the same sequence each run. The
        // random connection angles drawn in CreateRailroadSegmentContext therefore repeat, so a
        // failing creation or glue check can be reproduced. Values drawn from GameRandom are not
        // touched here.
        UnityEngine.Random.seed = 12838594;
    }

    /// <summary>
    /// Passing null makes every stage build a fresh RailroadContext with an object initializer
    /// instead of reinitialising one shared context; RailroadSegmentContextInitWithSegmentTest
    /// covers the shared-context path.
    /// </summary>
    [Test]
	public void RailroadCreationFromContextTest()
	{
        CheckRailroadContextInitCreation(null);
	}

    [Test]
    public void RailroadCreationFromPrefabTest()
    {
        // Loads a stored context by resource path and instantiates it. The landscape singleton
        // must hold no railroad before the call, and InstantiateMVC(true) must leave one there.
        Assert.IsTrue(Singleton<Landscape>.instance.Railroad == null);
        RailroadContext railroadContext = Railroad.Factory.Instance.GetContextFromUri("Database/System/RailroadCurves/UnitTestContexts/RailroadGraphUnitTest");
        railroadContext.InstantiateMVC(true);
        Assert.IsTrue(Singleton<Landscape>.instance.Railroad != null);
    }

    /// <summary>
    /// Wraps the segment tree rooted at root in a RailroadContext, creates the Railroad model from
    /// it and checks the model against the context array entry by entry. With no context given, the
    /// array comes from ConvertToArray and the fields are set directly. Otherwise
    /// InitWithRailroadSegmentContext must fill rootSegment and railroadSegments itself. Model
    /// segment i is compared with array entry i, so the model must keep the array order. The
    /// checked railroad is returned.
    /// </summary>
    private static Railroad CheckRailroadCreationFromContext(RailroadSegmentContext root, float defaultY, RailroadContext railroadContext = null)
	{
        if (railroadContext == null)
        {
            railroadContext = new RailroadContext
            {
                railroadSegments = RailroadSegmentContext.ConvertToArray(root),
                rootSegment = root,
                defaultY = defaultY
            };
        } else
        {
            railroadContext.InitWithRailroadSegmentContext(root, defaultY);
        }

        // Both construction routes must keep the given root as rootSegment.
        Assert.AreEqual(railroadContext.rootSegment, root);

        RailroadSegmentContext[] railroadSegments = railroadContext.railroadSegments;
        int railroadSegmentsCount = railroadSegments.Length;

        Railroad railroad = Railroad.Factory.Instance.CreateModel(railroadContext);

        // One model segment is expected per context entry; for a tree of a line, an arc and a line
        // that is 3.
        int railroadCount = railroadSegmentsCount;

        // Contexts built for this check never set looped, so the model must not be looped. Its
        // height must equal defaultY, for example 2.5 in the second stage of
        // CheckRailroadContextInitCreation.
        Assert.IsTrue(railroad.Looped == false);
        Assert.AreEqual(railroad.Position.y, defaultY);
        Assert.AreEqual(railroad.Count, railroadCount);

        // The first model segment's Previous must be the railroad's RootSegment rather than null.
        Assert.AreEqual(railroad[0].Previous, railroad.RootSegment);

        for (int i = 0; i < railroadSegmentsCount; i++)
        {
            RailroadSegment segment = railroad[i];
            RailroadSegmentContext segmentContext = railroadSegments[i];
            CheckRailroadSegmentWithContext(segment, railroadSegments[i]);
            
            // previousSegment holds array indices, with negative values for empty slots. Every
            // non-negative entry, on any path, must resolve to the same model segment that
            // Previous returns.
            int[] previousSegments = segmentContext.previousSegment;
            if (previousSegments != null && previousSegments.Length > 0)
            {
                for (int p = 0, l = previousSegments.Length; p < l; p++)
                {
                    int prevSegmentId = previousSegments[p];
                    if (prevSegmentId >= 0)
                    {
                        Assert.AreEqual(segment.Previous, railroad[prevSegmentId]);
                    }
                }
            }

            // For each path p that has a successor, GetNext(p) must return that model segment.
            // Next must agree only on the path chosen by NextPathIndex; a composite with
            // successors on paths 0 and 1 and NextPathIndex 0 has Next equal to the path 0
            // successor.
            int[] nextSegments = segmentContext.nextSegment;
            if (nextSegments != null && nextSegments.Length > 0)
            {
                for (int p = 0, l = nextSegments.Length; p < l; p++)
                {
                    int nextSegmentId = nextSegments[p];
                    if (nextSegmentId >= 0)
                    {
                        if (p == segment.NextPathIndex)
                        {
                            Assert.AreEqual(segment.Next, railroad[nextSegmentId]);
                        } 

                        Assert.AreEqual(segment.GetNext(p), railroad[nextSegmentId]);
                    }
                }
            }

            // OriginId ties each model segment back to its position i in the context array.
            Assert.AreEqual(segment.OriginId, i);
        }

        // The last array entry must have no Next, so the trees passed to this check must end the
        // followed path at their last array entry.
        Assert.IsNull(railroad[railroadSegmentsCount - 1].Next);

        return railroad;
    }

    /// <summary>
    /// Compares the per-segment fields copied from the context. The speed limit is a float compared
    /// with Mathf.Approximately, while the connection angle is compared exactly, so it must reach
    /// the model unchanged.
    /// </summary>
    static private void CheckRailroadSegmentWithContext(RailroadSegment segment, RailroadSegmentContext context)
    {
        Assert.AreEqual(segment.EnvironmentColor, context.environmentColor);
        Assert.AreEqual(segment.ConnectionAngle, context.connectionAngle);
        Assert.AreEqual(segment.Flipped, context.flipped);
        Assert.AreEqual(segment.Kind, context.kind);
        Assert.IsTrue(Mathf.Approximately(segment.SpeedLimit, context.speedLimit));

        int curveId;
        // GetRailroadCurveContext returns the curve context and, through curveId, which curve data
        // entry the segment uses; this check requires entry 0.
        RailroadCurveContext curveContext = context.GetRailroadCurveContext(out curveId);
        CheckRailroadSegmentCurveWithContext(segment.Curve, curveContext, curveContext.CurvesData, curveContext.CurveType);
        Assert.AreEqual(curveId, default(int));
    }

    /// <summary>
    /// Checks a model curve against its curve data by curve type, recursing into composite curves.
    /// For a composite, child i is checked against data entry i with compositeCheck set, which
    /// skips the view URI comparison that only the outer curve is checked for. curveId picks the
    /// data entry, and top-level calls use 0.
    /// </summary>
    static private void CheckRailroadSegmentCurveWithContext(RailroadSegmentBaseCurve curve, RailroadCurveContext context, RailroadCurveData[] curvesData, ERailroadSegmentCurveType curveType, int curveId = 0, bool compositeCheck = false)
    {
        RailroadCurveData curveParams = curvesData[curveId];
        switch (curveType)
        {
            // A point curve must report length 0, a line the length from its data, and an arc the
            // radius and sector angle from its data. For the arc fixture in
            // CreateRailroadSegmentContext these are 5 and 60.
            case ERailroadSegmentCurveType.Point:
                Assert.IsTrue(curve is RailroadSegmentPointCurve);
                Assert.AreEqual(curve.Length, default(float));
                break;
            case ERailroadSegmentCurveType.Line:
                Assert.IsTrue(curve is RailroadSegmentLineCurve);
                Assert.AreEqual(curve.Length, curveParams.Length);
                break;
            case ERailroadSegmentCurveType.Arc:
                RailroadSegmentArcCurve curveRadius = curve as RailroadSegmentArcCurve;
                Assert.IsNotNull(curveRadius);
                if (curveRadius != null)
                {
                    Assert.AreEqual(curveRadius.Radius, curveParams.Radius);
                    Assert.AreEqual(curveRadius.Angle, curveParams.SectorAngle);
                }
                break;
            case ERailroadSegmentCurveType.Composite:
                RailroadSegmentCompositeCurve curveComposite = curve as RailroadSegmentCompositeCurve;
                if (curveComposite != null)
                {
                    // The child count must equal the number of data entries, and each child's
                    // connection angle and flip come from its own entry. The composite fixture
                    // holds a line entry then an arc entry, so it has two children in that order.
                    int curveParamsCount = curvesData.Length;
                    Assert.AreEqual(curveComposite.CurvesCount, curveParamsCount);

                    for (int i = 0; i < curveParamsCount; i++)
                    {
                        RailroadCurveData nextCurveParams = curvesData[i];
                        Assert.AreEqual(curveComposite.GetAngle(i), nextCurveParams.ConnectionAngle);
                        Assert.AreEqual(curveComposite.GetFlip(i), nextCurveParams.Flipped);
                        CheckRailroadSegmentCurveWithContext(curve[i], context, context.CurvesData, nextCurveParams.CurveType, i, true);
                    }
                }
                break;
        }

        // Only the outermost call compares the view URI, using the curve context's first URI.
        if (!compositeCheck)
        {
            Assert.AreEqual(curve.ViewUri, context.GetViewURI(0));
        }
    }

    /// <summary>
    /// Grows one segment tree step by step and checks model creation after each step. Segments
    /// attached earlier stay attached, so every stage contains all earlier ones, with array sizes
    /// going 2, 3, 4, 5, 6, 7, 8, 10 and 12. These match the counts asserted in
    /// RailroadContextConvertRootToArrayTest for the same shapes. A non-null context is reused and
    /// reinitialised at every stage.
    /// </summary>
    static private void CheckRailroadContextInitCreation (RailroadContext context)
    {
        // First stage: a line followed by an arc, two segments, linked without glue.
        RailroadSegmentContext rootSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, String.Empty, true);
        RailroadSegmentContext nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, String.Empty, true);
        rootSegment.SetNext(nextSegment, 0, false);
        CheckRailroadCreationFromContext(rootSegment, 0f, context);

        // The second stage starts from a new root, so the glued chain of line, arc and line is
        // separate from the unglued pair above. defaultY 2.5 checks that the model height follows
        // the context.
        rootSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, String.Empty, true);
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, String.Empty, true);
        rootSegment.SetNext(nextSegment, 0, true);
        RailroadSegmentContext tempSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 75f, String.Empty, true);
        nextSegment.SetNext(tempSegment, 0, true);
        CheckRailroadCreationFromContext(rootSegment, 2.5f, context);

        // A composite after the last line gives the tree its first branching point; only its path
        // 0 is used at this stage.
        RailroadSegmentContext compositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, -75f, String.Empty, true);
        tempSegment.SetNext(compositeSegment, 0, true);
        CheckRailroadCreationFromContext(rootSegment, 0, context);

        tempSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, String.Empty, true);
        compositeSegment.SetNext(tempSegment, 0, true);
        CheckRailroadCreationFromContext(rootSegment, 3f, context);

        // Attaching to path 1 of the composite creates two branches, so the creation check now
        // depends on NextPathIndex to pick the branch Next follows.
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, -15f, String.Empty, true);
        compositeSegment.SetNext(nextSegment, 1, true);
        CheckRailroadCreationFromContext(rootSegment, 0, context);

        // tempSegment is here the arc on the first composite's path 0. A second composite is
        // appended to that branch, and another one follows at the end of the path 1 branch.
        compositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, 165f, String.Empty, true);
        tempSegment.SetNext(compositeSegment, 0, true);
        CheckRailroadCreationFromContext(rootSegment, 7, context);

        RailroadSegmentContext secondCompositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, 165f, String.Empty, true);
        nextSegment.SetNext(secondCompositeSegment, 0, true);
        CheckRailroadCreationFromContext(rootSegment, 8, context);

        // Both paths of the latest composite get a successor before the check, adding two segments
        // at once (8 to 10). The next block does the same for the other composite (10 to 12).
        tempSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -25f, String.Empty, true);
        compositeSegment.SetNext(tempSegment, 0, true);

        tempSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 115f, String.Empty, true);
        compositeSegment.SetNext(tempSegment, 1, true);
        CheckRailroadCreationFromContext(rootSegment, 10, context);

        tempSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 125f, String.Empty, true);
        secondCompositeSegment.SetNext(tempSegment, 0, true);
        tempSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -35f, String.Empty, true);
        secondCompositeSegment.SetNext(tempSegment, 1, true);
        CheckRailroadCreationFromContext(rootSegment, 12f, context);
    }
		
	/// <summary>
	/// Runs the same staged trees through InitWithRailroadSegmentContext on one shared context, so
	/// each stage overwrites what the previous stage stored.
	/// </summary>
	[Test]
	public void RailroadSegmentContextInitWithSegmentTest()
	{
        RailroadContext railroadContext = new RailroadContext();
        CheckRailroadContextInitCreation(railroadContext);
    }

	/// <summary>
	/// Covers the index overloads of SetNext and SetPrevious, which write into the int arrays.
	/// Writing path 1 into an array sized for path 0 must grow it and keep entry 0. Writing path 0
	/// into an array already sized for path 1 must keep its length and entry 1.
	/// </summary>
	[Test]
	public void RailroadSegmentContextSetNextPreviousIndexTest()
	{
        RailroadSegmentContextSetPreviousNextCheck(false, 0);
        RailroadSegmentContextSetPreviousNextCheck(true, 0);
        RailroadSegmentContextSetPreviousNextCheck(false, 1);
        RailroadSegmentContextSetPreviousNextCheck(true, 1);

        RailroadSegmentContext segment = RailroadSegmentContextSetPreviousNextCheck(true, 0);
        int[] nextArray = segment.nextSegment;
        RailroadSegmentContextSetPreviousNextCheck(true, 1, segment);
        Assert.IsTrue(segment.nextSegment.Length > nextArray.Length);
        Assert.AreEqual(segment.nextSegment[0], nextArray[0]);

        segment = RailroadSegmentContextSetPreviousNextCheck(true, 1);
        nextArray = segment.nextSegment;
        RailroadSegmentContextSetPreviousNextCheck(true, 0, segment);
        Assert.AreEqual(segment.nextSegment.Length, nextArray.Length);
        Assert.AreEqual(segment.nextSegment[1], nextArray[1]);

        segment = RailroadSegmentContextSetPreviousNextCheck(false, 0);
        int[] previousArray = segment.previousSegment;
        RailroadSegmentContextSetPreviousNextCheck(false, 1, segment);
        Assert.IsTrue(segment.previousSegment.Length > previousArray.Length);
        Assert.AreEqual(segment.previousSegment[0], previousArray[0]);

        segment = RailroadSegmentContextSetPreviousNextCheck(false, 1);
        previousArray = segment.previousSegment;
        RailroadSegmentContextSetPreviousNextCheck(false, 0, segment);
        Assert.AreEqual(segment.previousSegment.Length, previousArray.Length);
        Assert.AreEqual(segment.previousSegment[1], previousArray[1]);
    }

    /// <summary>
    /// Writes next index 2 or previous index 1 on the given path, then checks that the array is
    /// long enough and holds that value. When no segment is passed, a line segment with one line
    /// curve entry is built. Returning the segment lets the caller apply a second path to the same
    /// object.
    /// </summary>
    static private RailroadSegmentContext RailroadSegmentContextSetPreviousNextCheck(bool next, int pathIndex, RailroadSegmentContext segmentContextToCheck = null)
    {
        RailroadSegmentContext segmentContext = segmentContextToCheck;
        if (segmentContext == null)
        {
            RailroadCurveContext curveContext = new RailroadCurveContext { CurveType = ERailroadSegmentCurveType.Line, CurvesData = new RailroadCurveData[] { new RailroadCurveData { CurveType = ERailroadSegmentCurveType.Line, Length = 5f, ConnectionAngle = 10f } }, viewUri = new string[] { "dfdsdfdsf" } };
            segmentContext = new RailroadSegmentContext { curveContext = curveContext, connectionAngle = 10f, flipped = false };
        }

        if (next)
        {
            segmentContext.SetNext(2, pathIndex);
            Assert.IsNotNull(segmentContext.nextSegment);
            Assert.IsTrue(segmentContext.nextSegment.Length >= pathIndex + 1);
            Assert.AreEqual(segmentContext.nextSegment[pathIndex], 2);
        } else
        {
            segmentContext.SetPrevious(1, pathIndex);
            Assert.IsNotNull(segmentContext.previousSegment);
            Assert.IsTrue(segmentContext.previousSegment.Length >= pathIndex + 1);
            Assert.AreEqual(segmentContext.previousSegment[pathIndex], 1);
        }

        return segmentContext;
    }

    /// <summary>
    /// Builds one segment context from fixed curve fixtures: an arc of radius 5 and 60 degrees, a
    /// line of length 5, or a composite made of the line entry followed by the arc entry. Any other
    /// type leaves the curve context null, and name becomes the only view URI. Colour, speed limit
    /// and kind are drawn from GameRandom on each call, so only checks that read them back from the
    /// same context can rely on them.
    /// </summary>
    static private RailroadSegmentContext CreateRailroadSegmentContext(ERailroadSegmentCurveType type, bool flipped, float connectionAngle, string name = "", bool randomConnectionAngle = false)
    {
        RailroadCurveContext arcCurveContext = new RailroadCurveContext { CurveType = ERailroadSegmentCurveType.Arc, CurvesData = new RailroadCurveData[] {new RailroadCurveData { CurveType = ERailroadSegmentCurveType.Arc, Radius = 5f, SectorAngle = 60f, ConnectionAngle = -5f, Flipped = true }}, viewUri = new string[] {name}};
        RailroadCurveContext lineCurveContext = new RailroadCurveContext { CurveType = ERailroadSegmentCurveType.Line, CurvesData = new RailroadCurveData[] { new RailroadCurveData { CurveType = ERailroadSegmentCurveType.Line, Length = 5f, ConnectionAngle = 10f } }, viewUri = new string[] { name } };
        RailroadCurveContext curveContentContext = null;
        switch (type)
        {
            case ERailroadSegmentCurveType.Arc:
                curveContentContext = arcCurveContext;
                break;
            case ERailroadSegmentCurveType.Line:
                curveContentContext = lineCurveContext;
                break;
            case ERailroadSegmentCurveType.Composite:
                // The composite takes the line data as child 0 and the arc data as child 1, so
                // curve checks expect two children in that order.
                curveContentContext = new RailroadCurveContext { CurveType = ERailroadSegmentCurveType.Composite, CurvesData = new RailroadCurveData[] { lineCurveContext.CurvesData[0], arcCurveContext.CurvesData[0] }, viewUri = new string[] { name }}; 
                break;
        }

        // When requested, the angle passed in is discarded and replaced by a value from
        // UnityEngine.Random between -180 and 180. It repeats from run to run because SetupTest
        // fixes the seed.
        if (randomConnectionAngle)
        {
            connectionAngle = UnityEngine.Random.Range(-180f, 180.0f);
        }

        RailroadSegmentContext context = new RailroadSegmentContext { curveContext = curveContentContext, connectionAngle = connectionAngle, flipped = flipped, environmentColor = new Color(GameRandom.random.Value, GameRandom.random.Value, GameRandom.random.Value), speedLimit = GameRandom.random.Range(0, 120f), kind = (ERailroadSegmentKind)GameRandom.random.Range(0, 4) };
        return context;
    }

    /// <summary>
    /// Wraps one new segment in a context whose array holds only that segment, which is also its
    /// root. These single-segment contexts are the pieces passed to Push and Merge. The connection
    /// angle stays as given, because randomConnectionAngle keeps its default false.
    /// </summary>
    static private RailroadContext CreateRailoradContextWithSegment(ERailroadSegmentCurveType type, bool flipped, float connectionAngle, string name = "")
    {
        RailroadSegmentContext[] contexts = new RailroadSegmentContext[] { CreateRailroadSegmentContext(type, flipped, connectionAngle, name) };
        RailroadContext context = new RailroadContext { railroadSegments = contexts, rootSegment = contexts[0], looped = false, defaultY = 0f };
        return context;
    }

    /// <summary>
    /// Lets RailroadSegmentContextGlueCheck pick a curve fixture by curve type.
    /// </summary>
    private delegate RailroadCurveContext SelectCurveContext(ERailroadSegmentCurveType curveType);

    /// <summary>
    /// Chains many Merge calls. Each call returns its acceptor, which becomes the next acceptor, so
    /// the tree keeps growing and merge targets are chosen by position in the grown array. Merging
    /// onto a target that already has a successor on that path checks that the old successor is
    /// reattached after the merged part.
    /// </summary>
    [Test]
    public void RailroadContextInsertTest()
    {
        RailroadContext acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -25f);
        RailroadContext toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 15f);
        RailroadSegmentContext mergeToSegment = acceptorContext.railroadSegments[0];
        // The first merge is unglued and its result is dropped; the glued sequence below starts
        // again from new contexts.
        RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, false);

        acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "0A");
        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 15f, "1L");
        mergeToSegment = acceptorContext.railroadSegments[0];
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);
        
        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, -15f, "2A");
        mergeToSegment = acceptorContext.railroadSegments[1];
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, 115f, "3C");
        mergeToSegment = acceptorContext.railroadSegments[2];
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, 85f, "40A");
        mergeToSegment = acceptorContext.railroadSegments[3];
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -33f, "51L");
        // Reuses the previous merge target, this time on path 1, so the inserted line goes into
        // the second branch.
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 1, toMergeContext, true);

        mergeToSegment = acceptorContext.railroadSegments[5];
        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, 44f);
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        mergeToSegment = acceptorContext.railroadSegments[6];
        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, -120f);
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 150f);
        // RailroadContextInsertTest returns its acceptor, so at this point toMergeContextCopy
        // names the same context as acceptorContext, not a copy. It is used later as the acceptor
        // for the context built next.
        RailroadContext toMergeContextCopy = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);
    
        acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 31f, "0L");
        mergeToSegment = acceptorContext.railroadSegments[0];

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -14f, "3A");
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, false, 134f, "1C");
        mergeToSegment = acceptorContext.railroadSegments[0];
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -14f, "2A");
        mergeToSegment = acceptorContext.railroadSegments[1];
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 1, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 134f, "4L");
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 1, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -14f, "2A");
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);
        // Merges the whole second grown context after entry 1 of the first. This covers a
        // multi-segment toMerge whose last segment on path 0 must take over any existing
        // successor.
        mergeToSegment = toMergeContextCopy.railroadSegments[1];
        RailroadContextInsertTest(toMergeContextCopy, mergeToSegment, 0, acceptorContext, true);


        // The third sequence merges again and again after the same target without reselecting it,
        // so each new piece lands between the target and the piece merged before it.
        acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "0A");
        mergeToSegment = acceptorContext.railroadSegments[0];

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 15f, "1L");
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, false, 134f, "1C");
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

        mergeToSegment = acceptorContext.railroadSegments[1];
        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 134f, "4L");
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 1, toMergeContext, true);

        toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "0A");
        acceptorContext = RailroadContextInsertTest(acceptorContext, mergeToSegment, 0, toMergeContext, true);

    }

    /// <summary>
    /// Chains Push calls. Each call places the acceptor's current root after a chosen segment of
    /// the pushed context, and the pushed context's root becomes the acceptor's root. The acceptor
    /// is reused, so the track grows toward the front.
    /// </summary>
    [Test]
	public void RailroadContextPushTest()
    {
        RailroadContext acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -25f);
        RailroadContext pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 15f);
        RailroadSegmentContext pushSegmentContext = pushedContext.railroadSegments[0];
        int pathId = 0;
        RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, pathId, false);

        acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "0A");
        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 15f, "1L");
        pushSegmentContext = pushedContext.railroadSegments[0];
        pathId = 0;
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, pathId, true);

        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, -15f, "2A");
        pushSegmentContext = pushedContext.railroadSegments[0];
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);

        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, false, 115f, "3C");
        pushSegmentContext = pushedContext.railroadSegments[0];
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);

        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 25f, "1L");
        pushSegmentContext = pushedContext.railroadSegments[0];
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);

        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, 115f, "3C");
        pushSegmentContext = pushedContext.railroadSegments[0];
        // Pushing onto path 1 of a composite hangs the whole acceptor on its second branch. The
        // result is kept and later pushed into another acceptor as a multi-segment context.
        RailroadContext pushedToCompositeSegmentContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 1, true);

        acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "0A");
        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 15f, "1L");
        pushSegmentContext = pushedContext.railroadSegments[0];
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);

        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, -15f, "2A");
        pushSegmentContext = pushedContext.railroadSegments[0];
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);

        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, false, 115f, "3C");
        pushSegmentContext = pushedContext.railroadSegments[0];
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);
        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 25f, "1L");
        pushSegmentContext = pushedContext.railroadSegments[0];

        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);
        pushSegmentContext = pushedToCompositeSegmentContext.railroadSegments[0];
        // Here the pushed context is the one grown through a composite's path 1 above, with its
        // first array entry as the attach point.
        RailroadContextPushTest(acceptorContext, pushedToCompositeSegmentContext, pushSegmentContext, 0, true);

        acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "0A");
        RailroadSegmentContext originalMergeTo = acceptorContext.railroadSegments[0];
        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 15f, "1L");
        pushSegmentContext = pushedContext.railroadSegments[0];
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);

        RailroadContext tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "0A");
        pushSegmentContext = tempPushToContext.railroadSegments[0];
        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, false, 115f, "3C");

        // First builds a two-segment pushed context, an arc placed before a composite. The
        // acceptor is then attached to the path 0 successor of that context's first array entry,
        // on path 1.
        pushedContext = RailroadContextPushTest(pushedContext, tempPushToContext, pushSegmentContext, 0, true);
        pushSegmentContext = pushedContext.railroadSegments[0].nextSegmentTree[0];
        acceptorContext = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 1, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, -95f, "0A");
        pushSegmentContext = tempPushToContext.railroadSegments[0];
        pushedContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, 115f, "3C");

        pushedContext = RailroadContextPushTest(pushedContext, tempPushToContext, pushSegmentContext, 0, true);
        pushSegmentContext = pushedContext.railroadSegments[0].nextSegmentTree[0];
        RailroadContext result = RailroadContextPushTest(acceptorContext, pushedContext, pushSegmentContext, 0, true);

        acceptorContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 15f, "1L");
        // originalMergeTo is the arc that rooted the acceptor at the start of this block and now
        // sits inside result. A fresh line context is therefore pushed behind a segment deep in an
        // existing tree rather than behind a root.
        RailroadContextPushTest(acceptorContext, result, originalMergeTo, 0, true);
    }

    /// <summary>
    /// Pushes acceptor behind pushedSegment on pushPathId and checks the links. The acceptor's root
    /// is read before the push because, afterwards, the acceptor's root must be the pushed
    /// context's root. That old root must then link back to pushedSegment using the same path index
    /// on both sides. The segment count must be the sum of both contexts, for example 3 plus 1
    /// gives 4. With glue, the joint must be straight.
    /// </summary>
    static private RailroadContext RailroadContextPushTest(RailroadContext acceptor, RailroadContext pushed, RailroadSegmentContext pushedSegment, int pushPathId, bool glue, bool debug = false)
    {
        RailroadSegmentContext[] originalRailroadSegmentsArray = acceptor.railroadSegments;
        int originalLength = originalRailroadSegmentsArray.Length;
        RailroadSegmentContext mergeToSegment = acceptor.rootSegment;

        acceptor.Push(pushed, pushedSegment, pushPathId, glue);

        Assert.AreEqual(acceptor.rootSegment, pushed.rootSegment);

        RailroadSegmentContext[] railroadSegmentsToMerge = pushed.railroadSegments;
        RailroadSegmentContext[] validRailroadSegmentsArray = acceptor.railroadSegments;

        Assert.AreEqual(validRailroadSegmentsArray.Length, originalLength + railroadSegmentsToMerge.Length);
        // After the push the acceptor must hold a different segment array from the one read before
        // it.
        Assert.AreNotEqual(validRailroadSegmentsArray, originalRailroadSegmentsArray);
    
        Assert.AreEqual(mergeToSegment.previousSegmentTree[pushPathId], pushedSegment);
        Assert.AreEqual(pushedSegment.nextSegmentTree[pushPathId], mergeToSegment);
        if (glue)
        {
            CheckGluedSegmentsConnection(pushedSegment, mergeToSegment, pushPathId);
        }
        return acceptor;
    }

    /// <summary>
    /// Merges toMerge after mergeToSegment on mergeToPathId and checks the links. The target's
    /// successor on that path and toMerge's last segment on path 0 are read first, because the
    /// merge changes both. Afterwards toMerge's root must follow the target. The old successor, if
    /// any, must follow toMerge's last path 0 segment with only its first predecessor slot filled.
    /// With glue, both joints must be straight.
    /// </summary>
    static private RailroadContext RailroadContextInsertTest(RailroadContext acceptor, RailroadSegmentContext mergeToSegment, int mergeToPathId, RailroadContext toMerge, bool glue, bool debug = false)
    {
        RailroadSegmentContext[] originalRailroadSegmentsArray = acceptor.railroadSegments;
        int originalLength = originalRailroadSegmentsArray.Length;

        RailroadSegmentContext[] mergeFromNext = mergeToSegment.nextSegmentTree;
        // If the target has no successor on this path, or its next array is too short for the
        // path, this is null and the reattachment checks below are skipped.
        RailroadSegmentContext mergeResultNext = (mergeFromNext != null && mergeFromNext.Length > mergeToPathId) ? mergeFromNext[mergeToPathId] : null;

        RailroadSegmentContext mergeResultBegin = toMerge.rootSegment;
        RailroadSegmentContext mergeResultEnd = mergeResultBegin.LastSegment(0);

        acceptor.Merge(mergeToSegment, mergeToPathId, toMerge, glue);

        Assert.AreNotEqual(originalRailroadSegmentsArray, acceptor.railroadSegments);
        // Merge must add every segment of toMerge to the acceptor; merging a one-segment context
        // into a four-segment one gives five.
        Assert.AreEqual(acceptor.railroadSegments.Length, originalLength + toMerge.railroadSegments.Length);

        Assert.AreEqual(mergeToSegment.nextSegmentTree[mergeToPathId], mergeResultBegin);
        Assert.AreEqual(mergeResultBegin.previousSegmentTree[mergeToPathId], mergeToSegment);
        if(mergeResultNext != null)
        {
            Assert.AreEqual(mergeResultEnd.nextSegmentTree[0], mergeResultNext);
            Assert.AreEqual(mergeResultNext.previousSegmentTree[0], mergeResultEnd);
            // If the old successor has a second predecessor slot, it must be empty after the
            // merge, so nothing else stays linked to it from another path.
            if (mergeResultNext.previousSegmentTree.Length > 1)
            {
                Assert.IsTrue(mergeResultNext.previousSegmentTree[1] == null);
            }
        }
        if (glue)
        {
            CheckGluedSegmentsConnection(mergeToSegment, mergeResultBegin, mergeToPathId);
            if (mergeResultNext != null)
            {
                CheckGluedSegmentsConnection(mergeResultEnd, mergeResultNext, 0);
            }
        }
        return acceptor;
    }

    /// <summary>
    /// Glues every pairing of arc and line under all four flip combinations on path 0, then the
    /// pairings that involve a composite. When the first segment is a composite, path 1 is glued as
    /// well, because a composite has a second exit.
    /// </summary>
    [Test]
    public void RailroadSegmentContextGlueTest()
    {
        bool[] startFlippedArray = { false, true, false, true };
        bool[] endFlippedArray = { false, false, true, true };
        ERailroadSegmentCurveType[] firstArray = { ERailroadSegmentCurveType.Arc, ERailroadSegmentCurveType.Arc, ERailroadSegmentCurveType.Line, ERailroadSegmentCurveType.Line };
        ERailroadSegmentCurveType[] secondArray = { ERailroadSegmentCurveType.Arc, ERailroadSegmentCurveType.Line, ERailroadSegmentCurveType.Arc, ERailroadSegmentCurveType.Line };
        for(int f = 0, flCount = firstArray.Length; f < flCount; f++)
        {
            ERailroadSegmentCurveType firstType = firstArray[f];
            ERailroadSegmentCurveType secondType = secondArray[f];

            for (int p = 0, pCount = startFlippedArray.Length; p < pCount; p++)
            {
                RailroadSegmentContextGlueCheck(firstType, secondType, startFlippedArray[p], endFlippedArray[p], 0);
            }
        }

        firstArray = new ERailroadSegmentCurveType[] { ERailroadSegmentCurveType.Composite, ERailroadSegmentCurveType.Composite, ERailroadSegmentCurveType.Line, ERailroadSegmentCurveType.Arc};
        secondArray = new ERailroadSegmentCurveType[] {ERailroadSegmentCurveType.Arc, ERailroadSegmentCurveType.Line, ERailroadSegmentCurveType.Composite, ERailroadSegmentCurveType.Composite };
        for (int f = 0, flCount = firstArray.Length; f < flCount; f++)
        {
            ERailroadSegmentCurveType firstType = firstArray[f];
            ERailroadSegmentCurveType secondType = secondArray[f];

            for (int p = 0, pCount = startFlippedArray.Length; p < pCount; p++)
            {
                bool startFlipped = startFlippedArray[p];
                bool endFlipped = endFlippedArray[p];
                RailroadSegmentContextGlueCheck(firstType, secondType, startFlipped, endFlipped, 0);
                if (firstType == ERailroadSegmentCurveType.Composite)
                {
                    RailroadSegmentContextGlueCheck(firstType, secondType, startFlipped, endFlipped, 1);
                }
            }
        }
    }

    /// <summary>
    /// Builds two segments with connection angles 10 and 75 from fixture curves: an arc of radius 5
    /// and 60 degrees, a line of length 10, and a composite of that line then that arc. It glues
    /// the second segment to the first on pathIndex and requires a straight joint. The CurveType
    /// asserts confirm that the selector returned the fixture for the requested type.
    /// </summary>
    static public void RailroadSegmentContextGlueCheck(ERailroadSegmentCurveType first, ERailroadSegmentCurveType second, bool startFlipped, bool endFlipped, int pathIndex)
    {
        RailroadCurveContext curveArcContext = new RailroadCurveContext { Flipped = false, CurveType = ERailroadSegmentCurveType.Arc, CurvesData = new RailroadCurveData[] { new RailroadCurveData { CurveType = ERailroadSegmentCurveType.Arc, Radius = 5, SectorAngle = 60, ConnectionAngle = 15, Flipped = false } }, viewUri = new string[] { "..." } };
        RailroadCurveContext curveLineContext = new RailroadCurveContext { Flipped = false, CurveType = ERailroadSegmentCurveType.Line, CurvesData = new RailroadCurveData[] { new RailroadCurveData { CurveType = ERailroadSegmentCurveType.Line, Length = 10, ConnectionAngle = 5, Flipped = false }}, viewUri = new string[] { "..." } };
        RailroadCurveContext compositeContext = new RailroadCurveContext { CurveType = ERailroadSegmentCurveType.Composite, CurvesData = new RailroadCurveData[] { curveLineContext.CurvesData[0], curveArcContext.CurvesData[0] } };

        // Any type other than arc or line yields the composite fixture.
        RailroadContextTest.SelectCurveContext selectCurveContext = (ERailroadSegmentCurveType curveType) => {
            return curveType == ERailroadSegmentCurveType.Arc ? curveArcContext : (curveType == ERailroadSegmentCurveType.Line ? curveLineContext : compositeContext);
        };

        RailroadSegmentContext firstSegment = new RailroadSegmentContext { curveContext = selectCurveContext(first), connectionAngle = 10, flipped = startFlipped };
        Assert.AreEqual(firstSegment.curveContext.CurveType, first);
        RailroadSegmentContext secondSegment = new RailroadSegmentContext { curveContext = selectCurveContext(second), connectionAngle = 75, flipped = endFlipped };
        Assert.AreEqual(secondSegment.curveContext.CurveType, second);

        firstSegment.Glue(secondSegment, pathIndex);
        CheckGluedSegmentsConnection(firstSegment, secondSegment, pathIndex);
    }

    /// <summary>
    /// Checks that next starts in the direction in which previous ends on pathIndex. previous's
    /// connection angle is set to 0 while its markup direction is read, then put back, so its end
    /// direction is measured without its own connection angle. next is measured on path 0 with its
    /// angle as it is, and that angle value is written back afterwards. Both segments keep the
    /// connection angles they came in with.
    /// </summary>
    static private void CheckGluedSegmentsConnection(RailroadSegmentContext previous, RailroadSegmentContext next, int pathIndex)
    {
        float firstSegmentConnectionAngle = previous.connectionAngle;
        previous.connectionAngle = 0;
        Vector3 secondSegmentStart;
        Vector3 secondSegmentEnd;
        RailroadHelper.GetCurveMarkupLinesDirection(previous, pathIndex, out secondSegmentStart, out secondSegmentEnd);
        previous.connectionAngle = firstSegmentConnectionAngle;

        float secondSegmentConnectionAngle = next.connectionAngle;

        Vector3 firstSegmentStart;
        Vector3 firstSegmentEnd;
        RailroadHelper.GetCurveMarkupLinesDirection(next, 0, out firstSegmentStart, out firstSegmentEnd);

        // The cross product's y component gives the turn direction around the vertical axis; only
        // its sign is used, and only for the failure message.
        var cosA = Vector3.Cross(secondSegmentEnd, firstSegmentStart);
        // The dot product is clamped to [-1, 1] because float error on unit directions can push it
        // just past 1, and Mathf.Acos returns NaN outside that range. For example, 1.0000001
        // becomes 1 and gives an angle of 0.
        float dotObscured = secondSegmentEnd.x * firstSegmentStart.x + secondSegmentEnd.y * firstSegmentStart.y + secondSegmentEnd.z * firstSegmentStart.z;
        if (dotObscured > 1f)
        {
            dotObscured = 1f;
        }
        else if (dotObscured < -1f)
        {
            dotObscured = -1f;
        }
        // Signed angle in degrees between the two directions, used only as the assert message;
        // 57.29578 converts radians to degrees.
        var angle = Mathf.Sign(cosA.y) * 57.29578f * Mathf.Acos(dotObscured) * 1f;

        next.connectionAngle = secondSegmentConnectionAngle;
        // Glued pieces must meet with no bend at the joint; the dot product of the two directions
        // is compared with 1, so only float rounding of the directions is allowed.
        Assert.IsTrue(Mathf.Approximately(dotObscured, 1f), angle.ToString());
    }

    /// <summary>
    /// A composite segment's model must start with NextPathIndex 0. It must follow defaultPathIndex
    /// when that is set to 1 on the context before the model is created.
    /// </summary>
    [Test]
    public void RailroadSegmentContextDefaultPathIndexTest()
    {
        RailroadContext context = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, false, 115f);
        Railroad railroad = Railroad.Factory.Instance.CreateModel(context);
        Assert.AreEqual(railroad[0].NextPathIndex, 0);

        context = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, 115f);
        context.railroadSegments[0].defaultPathIndex = 1;
        railroad = Railroad.Factory.Instance.CreateModel(context);
        Assert.AreEqual(railroad[0].NextPathIndex, 1);
    }

    /// <summary>
    /// Builds tracks with Push and Merge and deletes segments one at a time, each delete checked by
    /// RailroadContextCheckDelete. In the first block the view URIs name the segments. Pushing 1
    /// then 0 gives 0, 1, 2, and deleting 1 unglued leaves 0, 2. Pushing 3 and deleting 0 leaves 3,
    /// 2. After pushing 4 and deleting 2, the root is deleted twice; the second delete hits a lone
    /// root and must empty the context.
    /// </summary>
    [Test]
    public void RailroadContextDeleteTest()
    {
        RailroadContext context = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "2");
        RailroadSegmentContext pushedSegment = context.railroadSegments[0];
        RailroadContext tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -20f, "1");
        RailroadSegmentContext pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, 155f, "0");
        RailroadSegmentContext firstPushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, firstPushTo, 0, true);
        RailroadContextCheckDelete(context, pushed: pushTo, glue: false);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 32f, "3");
        pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);
        RailroadContextCheckDelete(context, pushed: firstPushTo, glue: true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, -145f, "4");
        pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);
        RailroadContextCheckDelete(context, pushed: pushedSegment, glue: true);

        RailroadContextCheckDelete(context, pushed: context.rootSegment, glue: true);
        RailroadContextCheckDelete(context, pushed: context.rootSegment, glue: true);

        // Second block: seven single segments pushed in front of each other, then a middle line
        // deleted with glue, so its neighbours must be rejoined in a straight line.
        context = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f);
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -20f);
        pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, 155f);
        pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 32f);
        RailroadSegmentContext linePushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, linePushTo, 0, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -87f);
        pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, false, 100f);
        pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 10f);
        RailroadSegmentContext arcPushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, arcPushTo, 0, true);

        RailroadContextCheckDelete(context, pushed: linePushTo, glue: true);

        // With a composite pushed in front, the segment after it on path 0, arcPushTo, is deleted
        // next, which covers deletion right after a branching point.
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, -5f, "Composite");
        pushedSegment = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushedSegment, 0, true);
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -20f);
        pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);
        RailroadContextCheckDelete(context, pushed: arcPushTo, glue: true);

        // Builds a three-segment side track, pushTo then mergeTo then mergeFrom, and merges it
        // onto path 1 of the composite. The checks then delete its head, its tail and its last
        // remaining segment, leaving path 1 empty before the composite itself is deleted.
        RailroadContext tempMergeFromContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 10, "segment1");
        RailroadSegmentContext mergeTo = tempMergeFromContext.railroadSegments[0];
        RailroadContext toMergeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 120f, "segment2");
        RailroadSegmentContext mergeFrom = toMergeContext.railroadSegments[0];
        tempMergeFromContext.Merge(mergeTo, 0, toMergeContext, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -55, "segment");
        pushTo = tempPushToContext.railroadSegments[0];
        tempMergeFromContext.Push(tempPushToContext, pushTo, 0, true);
        context.Merge(pushedSegment, 1, tempMergeFromContext, true);
        RailroadContextCheckDelete(context, pushed: pushTo, glue: true);
    
        RailroadContextCheckDelete(context, pushed: mergeFrom, glue: true);
        RailroadContextCheckDelete(context, pushed: mergeTo, glue: true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, 56);
        pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);
        RailroadContextCheckDelete(context, pushed: pushedSegment, glue: true);

        // Last block: a composite with a line on path 0, an arc pushed in front, and an arc
        // followed by a line on path 1. Deleting the composite removes it together with its path 1
        // branch, so five segments become two, and the arc in front must be joined to the line
        // from path 0.
        context = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, -5f, "Composite");
        pushTo = context.railroadSegments[0];
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -20);
        context.Merge(pushTo, 0, tempPushToContext, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 10f);
        pushedSegment = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushedSegment, 0, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 10f);
        mergeTo = tempPushToContext.railroadSegments[0];
        context.Merge(pushTo, 1, tempPushToContext, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 120f);
        context.Merge(mergeTo, 0, tempPushToContext, true);
        RailroadContextCheckDelete(context, pushed: pushTo, glue: true);
    }

    /// <summary>
    /// Logs a segment's first view URI and its four link arrays, for inspecting a tree in the Unity
    /// console.
    /// </summary>
    static private void PrintSegmentPreviousAndNext(RailroadSegmentContext segment)
    {
        Debug.Log(segment.curveContext.GetViewURI(0) + ":");
        PrintSegmentsArray(segment.previousSegmentTree, "Previous");
        PrintSegmentsArray(segment.previousSegment, "PreviousIndex");
        PrintSegmentsArray(segment.nextSegmentTree, "Next");
        PrintSegmentsArray(segment.nextSegment, "NextIndex");
    }

    /// <summary>
    /// Prints each entry by its first view URI, or "null" for an empty slot; a null array prints
    /// nothing.
    /// </summary>
    static private void PrintSegmentsArray(RailroadSegmentContext[] segments, string legend)
    {
        if (segments != null)
        {
            for (int i = 0, l = segments.Length; i < l; i++)
            {
                RailroadSegmentContext segment = segments[i];
                Debug.Log(legend + "[" + i + "]=" + (segment != null ? segment.curveContext.GetViewURI(0) : "null"));
            }
        }
    }

    /// <summary>
    /// Index version: prints the raw array positions, where -1 marks an empty slot.
    /// </summary>
    static private void PrintSegmentsArray(int[] segments, string legend)
    {
        if (segments != null)
        {
            for (int i = 0, l = segments.Length; i < l; i++)
            {
                Debug.Log(legend + "[" + i + "]=" + segments[i]);
            }
        }
    }

    /// <summary>
    /// Deletes pushed from deleteFrom and checks the result against a snapshot taken first. The
    /// segments expected to disappear are pushed plus CollectChildren(pushed, 1), its whole second
    /// branch, while its path 0 successor stays. An empty context is expected only when pushed is
    /// the root with no path 0 successor. Otherwise each former predecessor must now lead to the
    /// former path 0 successor. The array must shrink by the number removed, for example 3 for a
    /// composite with a two-segment branch 1.
    /// </summary>
    static RailroadContext RailroadContextCheckDelete(RailroadContext deleteFrom, RailroadSegmentContext pushed, bool glue)
    {
        RailroadSegmentContext[] originalSegments = deleteFrom.railroadSegments;
        int railroadSegmentsCount = originalSegments.Length;
        RailroadSegmentContext[] prevAr = pushed.previousSegmentTree;
        int prevCount = prevAr != null ? prevAr.Length : 0;
        RailroadSegmentContext[] nextAr = pushed.nextSegmentTree;
        int nextCount = nextAr != null ? nextAr.Length : 0;

        int maxCount = Mathf.Max(nextCount, prevCount);
        RailroadSegmentContext[] validPreviousArray = null;
        RailroadSegmentContext[] validNextArray = null;
        List<RailroadSegmentContext> validationTreeSegments = new List<RailroadSegmentContext>(RailroadContext.CollectChildren(pushed, 1));
        validationTreeSegments.Add(pushed);
        RailroadSegmentContext validationNext = nextCount > 0 ? nextAr[0] : null;
        // maxCount 0 means pushed has no link slots at all; with result false, the else branch
        // requires root and array to be null.
        bool result = maxCount > 0 && (pushed != deleteFrom.rootSegment || validationNext != null);
        if (result)
        {
            validPreviousArray = new RailroadSegmentContext[maxCount];
            if (prevAr != null)
            {
                Array.Copy(prevAr, validPreviousArray, prevAr.Length);
            }

            validNextArray = new RailroadSegmentContext[maxCount];
            if (nextAr != null)
            {
                // Slot 1 of the array read from nextSegmentTree is set to null before copying, so
                // the expected path 1 successor is empty. That branch is deleted along with
                // pushed, and only the path 0 successor is expected to be reconnected.
                if (nextAr.Length > 1)
                {
                    nextAr[1] = null;
                }
                Array.Copy(nextAr, validNextArray, nextAr.Length);
            }
        }

        // Delete runs only after the snapshot, because every assertion below compares against
        // values captured before it.
        deleteFrom.Delete(pushed, glue);

        if (result)
        {
            for (int i = 0; i < maxCount; i++)
            {
                RailroadSegmentContext validPreviousSegment = validPreviousArray[i];
                RailroadSegmentContext validNextSegment = validNextArray[i];

                if (validPreviousSegment != null)
                {
                    // Every predecessor, on whatever path i it used, must now point on that same
                    // path to the old path 0 successor, which is null when pushed was a tail.
                    Assert.IsTrue(validPreviousSegment.nextSegmentTree[i] == validNextArray[0]);
                    if (validNextSegment != null)
                    {
                        Assert.AreEqual(validNextSegment.previousSegmentTree[i], validPreviousSegment);
                        if (glue)
                        {
                            CheckGluedSegmentsConnection(validPreviousSegment, validNextSegment, i);
                        }
                    }
                }

                // A successor that had no predecessor on this path must have that slot cleared.
                if (validNextSegment != null && validPreviousSegment == null)
                {
                    Assert.IsTrue(validNextSegment.previousSegmentTree[i] == null);
                    if (i == 0 && pushed == deleteFrom.rootSegment)
                    {
                        Assert.AreEqual(deleteFrom.rootSegment, validNextSegment);
                    }
                }
            }

            int validationCount = validationTreeSegments.Count;
            RailroadSegmentContext[] newArray = deleteFrom.railroadSegments;
            int finalCount = newArray.Length;
            // The context must hold a new array with none of the removed segments; deleting a
            // middle segment from seven leaves six.
            Assert.AreNotEqual(newArray, originalSegments);
            Assert.AreEqual(finalCount, railroadSegmentsCount - validationCount);
            for (int k = 0; k < finalCount; k++)
            {
                for (int t = 0; t < validationCount; t++)
                {
                    Assert.AreNotEqual(newArray[k], validationTreeSegments[t]);
                }
            }
        } else
        {
            Assert.IsNull(deleteFrom.rootSegment);
            Assert.IsNull(deleteFrom.railroadSegments);
        }

        return deleteFrom;
    }

    /// <summary>
    /// Builds trees with Push and Merge and checks CollectChildren(segment, pathId) against
    /// hand-written lists. The expected lists give the order: every segment reachable after segment
    /// through pathId, depth first, with each later composite's path 0 listed before its path 1,
    /// and segment itself excluded. A path with nothing attached gives an empty list.
    /// </summary>
    [Test]
    public void RailroadContextCollectChildrenTest()
    {
        RailroadContext context = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 15f, "4");
        RailroadSegmentContext pushedSegment4 = context.railroadSegments[0];
        RailroadContext tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -20f, "3");
        RailroadSegmentContext pushTo33 = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo33, 0, true);
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, true, 155f, "2");
        RailroadSegmentContext pushTo22 = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo22, 0, true);
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 32f, "1");
        RailroadSegmentContext pushTo11 = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo11, 0, true);
        // The pushes build 1, 2, 3, 4 from front to back, so the segments after 2 are 3 then 4.
        RailroadSegmentContext[] children = new RailroadSegmentContext[] { pushTo33, pushedSegment4 };
        CheckRailroadContextCollectChildren(context, pushTo22, 0, children);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, -5f, "Composite");
        RailroadSegmentContext pushedSegmentToComposite = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushedSegmentToComposite, 0, true);
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -20f);
        RailroadSegmentContext pushTo = tempPushToContext.railroadSegments[0];
        context.Push(tempPushToContext, pushTo, 0, true);

        // After a line and a composite are pushed in front, the composite's path 0 reaches all
        // four older segments, while its path 1 is still empty.
        children = new RailroadSegmentContext[] { pushTo11, pushTo22, pushTo33, pushedSegment4};
        CheckRailroadContextCollectChildren(context, pushedSegmentToComposite, 0, children);
        children = new RailroadSegmentContext[0];
        CheckRailroadContextCollectChildren(context, pushedSegmentToComposite, 1, children);

        RailroadContext toPushContext1 = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 10);
        RailroadSegmentContext mergeTo1 = toPushContext1.railroadSegments[0];
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 120f);
        RailroadSegmentContext mergeFrom1 = tempPushToContext.railroadSegments[0];
        toPushContext1.Merge(mergeTo1, 0, tempPushToContext, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -55, "Arc");
        RailroadSegmentContext pushTo1 = tempPushToContext.railroadSegments[0];
        toPushContext1.Push(tempPushToContext, pushTo1, 0, true);
        context.Merge(pushedSegmentToComposite, 1, toPushContext1, true);

        // The merged side track is pushTo1, mergeTo1, mergeFrom1 in track order, and that is the
        // order expected.
        children = new RailroadSegmentContext[] { pushTo1, mergeTo1, mergeFrom1 };
        CheckRailroadContextCollectChildren(context, pushedSegmentToComposite, 1, children);

        RailroadContext toPushContext2 = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, -5, "Composite");
        RailroadSegmentContext pushedSegment2 = toPushContext2.railroadSegments[0];
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -20f);
        RailroadSegmentContext pushTo2 = tempPushToContext.railroadSegments[0];
        toPushContext2.Merge(pushedSegment2, 0, tempPushToContext, true);

        toPushContext1 = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 10f);
        RailroadSegmentContext pushedSegment3 = toPushContext1.railroadSegments[0];
        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, 120f);
        RailroadSegmentContext mergeTo3 = tempPushToContext.railroadSegments[0];
        toPushContext1.Merge(pushedSegment3, 0, tempPushToContext, true);

        tempPushToContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, -55, "Arc");
        RailroadSegmentContext pushTo3 = tempPushToContext.railroadSegments[0];
        toPushContext1.Push(tempPushToContext, pushTo3, 0, true);
        toPushContext2.Merge(pushedSegment2, 1, toPushContext1, true);
        // Merging a composite subtree after mergeFrom1 extends the path 1 branch. The new
        // composite's path 0 line, pushTo2, is listed before its path 1 chain of pushTo3,
        // pushedSegment3 and mergeTo3.
        context.Merge(mergeFrom1, 0, toPushContext2, true);
        children = new RailroadSegmentContext[] { pushTo1, mergeTo1, mergeFrom1, pushedSegment2,  pushTo2, pushTo3, pushedSegment3, mergeTo3 };
        CheckRailroadContextCollectChildren(context, pushedSegmentToComposite, 1, children);

        context = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, -5f, "Composite");
        RailroadSegmentContext pushedSegment = context.railroadSegments[0];
        // Setting null on path 1 leaves a composite with no successors, so both paths must give
        // empty lists.
        pushedSegment.SetNext(null, 1, false);
        children = new RailroadSegmentContext[0];
        CheckRailroadContextCollectChildren(context, pushedSegment, 0, children);
        CheckRailroadContextCollectChildren(context, pushedSegment, 1, children);
    }

    /// <summary>
    /// Requires the exact order, not only the same members.
    /// </summary>
    static private void CheckRailroadContextCollectChildren(RailroadContext context, RailroadSegmentContext segment, int pathId, RailroadSegmentContext[] result)
    {
        RailroadSegmentContext[] children = RailroadContext.CollectChildren(segment, pathId);
        int count = result.Length;
        Assert.AreEqual(result.Length, children.Length);
        for (int i = 0; i < count; i++)
        {
            Assert.AreEqual(children[i], result[i]);
        }
    }

    /// <summary>
    /// Covers SetNext with segments, glued and unglued, on paths 0 and 1. It also overwrites or
    /// clears one path of a composite while the other path keeps its successor. Angles are not
    /// randomised here, so the glue checks see the same inputs every run.
    /// </summary>
    [Test]
    public void RailroadSegmentContextSetNextTest()
    {
        RailroadSegmentContext currentSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, "", false);
        RailroadSegmentContext nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        int pathId = 0;
        bool glue = false;
        currentSegment.SetNext(nextSegment, pathId, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        currentSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 120f, "", false);
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        pathId = 0;
        glue = true;
        currentSegment.SetNext(nextSegment, pathId, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        currentSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, false, 120f, "", false);
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        pathId = 0;
        glue = false;
        currentSegment.SetNext(nextSegment, pathId, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        currentSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, false, 120f, "", false);
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        pathId = 1;
        glue = false;
        currentSegment.SetNext(nextSegment, pathId, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        currentSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, false, 120f, "", false);
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        pathId = 0;
        glue = true;
        currentSegment.SetNext(nextSegment, pathId, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        currentSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, false, 120f, "", false);
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        pathId = 1;
        glue = true;
        currentSegment.SetNext(nextSegment, pathId, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        // Path 0 was never set on this composite, so it must read as null even though the array
        // already has room for path 1.
        CheckRailroadSegmentContextSetNext(currentSegment, null, 0, glue);

        currentSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, false, 120f, "", false);
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        pathId = 0;
        glue = true;
        currentSegment.SetNext(nextSegment, pathId, glue);
        // Setting path 1 after path 0 must keep path 0's successor; the following block does the
        // same in the reverse order.
        RailroadSegmentContext sgement2 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        int path = 1;
        currentSegment.SetNext(sgement2, path, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, sgement2, path, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        currentSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, false, 120f, "", false);
        nextSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        pathId = 1;
        glue = true;
        currentSegment.SetNext(nextSegment, pathId, glue);
        sgement2 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, true, -15f, "", false);
        path = 0;
        currentSegment.SetNext(sgement2, path, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, sgement2, path, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        // Clearing path 0 must leave the path 1 successor linked. Clearing path 1 after path 0 is
        // set again must likewise leave path 0 alone, and clearing both leaves two null slots.
        currentSegment.SetNext(null, 0, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, null, path, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, nextSegment, pathId, glue);

        currentSegment.SetNext(sgement2, 0, glue);
        currentSegment.SetNext(null, 1, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, sgement2, path, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, null, pathId, glue);
        currentSegment.SetNext(null, 0, glue);
        currentSegment.SetNext(null, 1, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, null, path, glue);
        CheckRailroadSegmentContextSetNext(currentSegment, null, pathId, glue);
    }

    /// <summary>
    /// For a non-null next, the link must exist in both directions under the same path index, so
    /// next's previous array must be grown to that index, and with glue the joint must be straight.
    /// For null, only the slot on current is checked. In both cases current's next array must
    /// already be long enough for pathId.
    /// </summary>
    static void CheckRailroadSegmentContextSetNext(RailroadSegmentContext current, RailroadSegmentContext next, int pathId, bool glue)
    {
        if(next != null)
        {
            Assert.AreEqual(current.nextSegmentTree[pathId], next);
            Assert.AreEqual(next.previousSegmentTree[pathId], current);
            Assert.IsTrue(next.previousSegmentTree.Length >= pathId + 1);
            if (glue)
            {
                CheckGluedSegmentsConnection(current, next, pathId);
            }
        } else
        {
            Assert.IsTrue(current.nextSegmentTree[pathId] == next);
        }
        Assert.IsTrue(current.nextSegmentTree.Length >= pathId + 1);
    }

    /// <summary>
    /// Grows the same tree shapes as CheckRailroadContextInitCreation and checks ConvertToArray
    /// after each step. The expected length counts every segment reachable through any path, for
    /// example 8 becomes 10 once both paths of a composite get a successor.
    /// </summary>
    [Test]
    public void RailroadContextConvertRootToArrayTest()
    {
        RailroadSegmentContext segment0 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, "", false);
        RailroadSegmentContext segment1 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        segment0.SetNext(segment1, 0, false);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, false, 2);

        segment0 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, "", false);
        segment1 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        segment0.SetNext(segment1, 0, true);
        RailroadSegmentContext tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 75f, "", false);
        segment1.SetNext(tempCompositeSegmentToConvert, 0, true);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 3);

        RailroadSegmentContext compositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, -75f, "", false);
        tempCompositeSegmentToConvert.SetNext(compositeSegment, 0, true);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 4);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        compositeSegment.SetNext(tempCompositeSegmentToConvert, 0, true);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 5);

        RailroadSegmentContext lineSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, -15f, "", false);
        compositeSegment.SetNext(lineSegment, 1, true);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 6);

        compositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, 165f, "", false);
        tempCompositeSegmentToConvert.SetNext(compositeSegment, 0, true);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 7);

        RailroadSegmentContext secondCompositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, 165, "", false);
        lineSegment.SetNext(secondCompositeSegment, 0, true);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 8);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -25f, "", false);
        compositeSegment.SetNext(tempCompositeSegmentToConvert, 0, true);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 115f, "", false);
        compositeSegment.SetNext(tempCompositeSegmentToConvert, 1, true);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 10);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 125, "", false);
        secondCompositeSegment.SetNext(tempCompositeSegmentToConvert, 0, true);

        /// overload test
        tempCompositeSegmentToConvert.SetPrevious(null, 1);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -35f, "", false);
        secondCompositeSegment.SetNext(tempCompositeSegmentToConvert, 1, true);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 12);

        // A composite with both paths set to null converts to a one-entry array.
        segment0 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, -75, "", false);
        segment0.SetNext(null, 0, false);
        segment0.SetNext(null, 1, false);
        CheckRailroadSegmentContextConvertTreeToArray(segment0, true, 1);

    }

    /// <summary>
    /// Walks the tree from segment and checks it against the array from ConvertToArray. Each
    /// segment must sit at its own index, each predecessor must have a lower index and appear in
    /// previousSegment, and empty predecessor slots must be -1. Successors go through
    /// CheckNextSegment, which recurses back here. Together these require every link to run from a
    /// lower array index to a higher one.
    /// </summary>
    static void CheckRailroadSegmentContext(RailroadSegmentContext segment, RailroadSegmentContext[] segmentsArray, bool glue)
    {
        Assert.AreEqual(segmentsArray[segment.index], segment);

        RailroadSegmentContext[] prev = segment.previousSegmentTree;
        if (prev != null && prev.Length > 0)
        {
            for (int i = 0, l = prev.Length; i < l; i++)
            {
                RailroadSegmentContext prevSegment = prev[i];
                if (prevSegment != null)
                {
                    RailroadSegmentContext convertedSegment = segmentsArray[prevSegment.index];
                    Assert.AreEqual(convertedSegment, prevSegment);
                    Assert.AreEqual(segmentsArray[segment.previousSegment[i]], prevSegment);
                    Assert.IsTrue(convertedSegment.index < segment.index);
                    if (glue && convertedSegment != null)
                    {
                        CheckGluedSegmentsConnection(convertedSegment, segment, i);
                    }
                } else
                {
                    Assert.AreEqual(segment.previousSegment[i], -1);
                }
            }
        }

        RailroadSegmentContext[] next = segment.nextSegmentTree;
        if (next != null && next.Length > 0)
        {
            for (int i = 0, l = next.Length; i < l; i++)
            {
                CheckNextSegment(segment, next[i], segmentsArray, i, glue);
            }
        }
    }

    /// <summary>
    /// Checks one successor slot: a linked successor must be found through nextSegment, sit after
    /// segment in the array and then be checked in turn, while an empty slot must hold -1.
    /// </summary>
    static void CheckNextSegment(RailroadSegmentContext segment, RailroadSegmentContext next, RailroadSegmentContext[] segmentsArray, int index, bool glue)
    {
        if (segment != null && next != null)
        {
            RailroadSegmentContext nextSegment = segmentsArray[segment.nextSegment[index]];
            Assert.AreEqual(nextSegment, next);
            Assert.IsTrue(nextSegment.index > segment.index);
            CheckRailroadSegmentContext(next, segmentsArray, glue);
        } else if(segment != null)
        {
            Assert.AreEqual(segment.nextSegment[index], -1);
        }
    }

    /// <summary>
    /// Converts from root, checks the expected count, then walks the whole tree from root.
    /// </summary>
    static void CheckRailroadSegmentContextConvertTreeToArray(RailroadSegmentContext root, bool glue, int length)
    {
        RailroadSegmentContext[] arr = RailroadSegmentContext.ConvertToArray(root);
        Assert.AreEqual(arr.Length, length);
        CheckRailroadSegmentContext(root, arr, glue);
    }

    /// <summary>
    /// Builds the same tree shapes, converts each to an array, wipes the object links and rebuilds
    /// them with ConvertToTree. The last part does the same for a context left behind by a delete,
    /// so the index arrays must also be correct after Delete.
    /// </summary>
    [Test]
    public void RailroadContextConvertArrayToTreeTest()
    {
        RailroadSegmentContext segment0 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, "", false);
        RailroadSegmentContext segment1 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        segment0.SetNext(segment1, 0, false);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, false);

        segment0 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, "", false);
        segment1 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        segment0.SetNext(segment1, 0, true);
        RailroadSegmentContext tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 75f, "", false);
        segment1.SetNext(tempCompositeSegmentToConvert, 0, true);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, true);

        RailroadSegmentContext compositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, -75f, "", false);
        tempCompositeSegmentToConvert.SetNext(compositeSegment, 0, true);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, true);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        compositeSegment.SetNext(tempCompositeSegmentToConvert, 0, true);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, true);

        RailroadSegmentContext lineSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, -15f, "", false);
        compositeSegment.SetNext(lineSegment, 1, true);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, true);

        compositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, 165f, "", false);
        tempCompositeSegmentToConvert.SetNext(compositeSegment, 0, true);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, true);

        RailroadSegmentContext secondCompositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, 165, "", false);
        lineSegment.SetNext(secondCompositeSegment, 0, true);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, true);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -25f, "", false);
        compositeSegment.SetNext(tempCompositeSegmentToConvert, 0, true);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 115f, "", false);
        compositeSegment.SetNext(tempCompositeSegmentToConvert, 1, true);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, true);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 125, "", false);
        secondCompositeSegment.SetNext(tempCompositeSegmentToConvert, 0, true);
        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -35f, "", false);
        secondCompositeSegment.SetNext(tempCompositeSegmentToConvert, 1, true);
        RailroadSegmentContextGetNullifiedArrayAndCheck(segment0, true);

        // A composite with a line on path 0 and an arc on path 1 loses the arc through Delete; the
        // remaining two segments are then round-tripped from the context's current root.
        RailroadContext context = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Composite, true, -5f, "Composite");
        RailroadSegmentContext rootSegmentContext = context.railroadSegments[0];
        RailroadContext compositeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Line, true, -20);
        context.Merge(rootSegmentContext, 0, compositeContext, true);

        compositeContext = CreateRailoradContextWithSegment(ERailroadSegmentCurveType.Arc, false, 10f);
        tempCompositeSegmentToConvert = compositeContext.railroadSegments[0];
        context.Merge(rootSegmentContext, 1, compositeContext, true);
        RailroadContextCheckDelete(context, tempCompositeSegmentToConvert, true);

        RailroadSegmentContextGetNullifiedArrayAndCheck(context.rootSegment, true);
    }

    /// <summary>
    /// Sets index to -1 and both object link arrays to null on every entry, leaving only the
    /// previousSegment and nextSegment index arrays, so ConvertToTree must rebuild everything from
    /// those.
    /// </summary>
    static RailroadSegmentContext[] RailroadSegmentContextGetNullifiedArrayAndCheck(RailroadSegmentContext root, bool glue)
    {
        RailroadSegmentContext[] array = RailroadSegmentContext.ConvertToArray(root);
        for(int i = 0, l = array.Length; i < l; i++)
        {
            RailroadSegmentContext segment = array[i];
            segment.index = -1;
            segment.previousSegmentTree = null;
            segment.nextSegmentTree = null;
        }
        CheckRailroadSegmentContextConvertArrayToTree(array, glue);
        return array;
    }

    /// <summary>
    /// Rebuilds the tree and checks both directions of every link against the index arrays. Each
    /// entry must be reached by a link from another entry, which is recorded in checkResult, and
    /// converting the rebuilt tree back must give the same array order. A lone segment would never
    /// be marked, so this check needs at least two linked segments.
    /// </summary>
    static void CheckRailroadSegmentContextConvertArrayToTree(RailroadSegmentContext[] segmentsArray, bool glue)
    {
        RailroadSegmentContext root = RailroadSegmentContext.ConvertToTree(segmentsArray, glue);
        int length = segmentsArray.Length;
        bool[] checkResult = new bool[length];

        // The rebuilt root must be array entry 0.
        Assert.AreEqual(root, segmentsArray[0]);

        for (int i = 0; i < length; i++)
        {
            RailroadSegmentContext toCheck = segmentsArray[i];
            CheckNextPrevious(toCheck, segmentsArray, checkResult, false);
            CheckNextPrevious(toCheck, segmentsArray, checkResult, true, glue);
        }

        RailroadSegmentContext[] convertedArray = RailroadSegmentContext.ConvertToArray(root);
        Assert.AreEqual(convertedArray.Length, length);
        for (int i = 0; i < length; i++)
        {
            Assert.IsTrue(checkResult[i]);
            Assert.AreEqual(convertedArray[i], segmentsArray[i]);
        }
    }

    /// <summary>
    /// Checks one direction of a segment's links. The index and object arrays must both be null or
    /// have equal lengths. A non-negative index must point at the array entry held in the same
    /// slot, whose restored index must match, and a negative index requires an empty slot.
    /// Successor joints are also checked when glue is set.
    /// </summary>
    static void CheckNextPrevious(RailroadSegmentContext segment, RailroadSegmentContext[] segmentsArray, bool[] checkedSegments, bool next, bool glue = false)
    {
        int[] currentSegmentIndexArray = next ? segment.nextSegment : segment.previousSegment;
        RailroadSegmentContext[] currentSegmentsArray = next ? segment.nextSegmentTree : segment.previousSegmentTree;
        if (currentSegmentIndexArray == null || currentSegmentsArray == null)
        {
            Assert.IsNull(currentSegmentIndexArray);
            Assert.IsNull(currentSegmentsArray);
            return;
        }
        Assert.AreEqual(currentSegmentIndexArray.Length, currentSegmentsArray.Length);

        for (int i = 0, l = currentSegmentIndexArray.Length; i < l; i++)
        {
            int currentSegmentIndex = currentSegmentIndexArray[i];
            if (currentSegmentIndex >= 0)
            {
                RailroadSegmentContext currentSegment = currentSegmentsArray[i];
                if (currentSegment != null)
                {
                    Assert.IsTrue(currentSegment.index >= 0);
                    Assert.AreEqual(segmentsArray[currentSegmentIndex], currentSegment);
                    Assert.AreEqual(currentSegmentIndex, currentSegment.index);
                    checkedSegments[currentSegment.index] = true;
                    if (next && glue)
                    {
                        CheckGluedSegmentsConnection(segment, currentSegment, i);
                    }
                }
            } else
            {
                Assert.IsNull(currentSegmentsArray[i]);
            }
        }
    }

    /// <summary>
    /// Checks LastSegment(pathId) while a tree grows. The expected results show the path index
    /// followed at every composite on the way, while single-path segments are simply passed
    /// through. From the root, path 1 takes the second branch of both composites and ends at the
    /// last arc of the second one.
    /// </summary>
    [Test]
    public void RailroadSegmentContextTreeFindLastTest()
    {
        RailroadSegmentContext segment0 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, "", false);
        RailroadSegmentContext segment1 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        segment0.SetNext(segment1, 0, false);
        CheckRailroadSegmentContextTreeFindLast(segment0, 0, segment1);

        segment0 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, true, 120f, "", false);
        segment1 = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        segment0.SetNext(segment1, 0, true);
        RailroadSegmentContext tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 75f, "", false);
        segment1.SetNext(tempCompositeSegmentToConvert, 0, true);
        // A plain chain of three ends at its last line for path 0.
        CheckRailroadSegmentContextTreeFindLast(segment0, 0, tempCompositeSegmentToConvert);

        RailroadSegmentContext compositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, -75f, "", false);
        tempCompositeSegmentToConvert.SetNext(compositeSegment, 0, true);
        CheckRailroadSegmentContextTreeFindLast(segment0, 0, compositeSegment);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -15f, "", false);
        compositeSegment.SetNext(tempCompositeSegmentToConvert, 0, true);
        CheckRailroadSegmentContextTreeFindLast(segment0, 0, tempCompositeSegmentToConvert);

        RailroadSegmentContext lineSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, -15f, "", false);
        compositeSegment.SetNext(lineSegment, 1, true);
        // Adding a second branch does not change where path 0 ends; path 1 now ends at the new
        // line.
        CheckRailroadSegmentContextTreeFindLast(segment0, 0, tempCompositeSegmentToConvert);
        CheckRailroadSegmentContextTreeFindLast(segment0, 1, lineSegment);

        compositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, 165f, "", false);
        tempCompositeSegmentToConvert.SetNext(compositeSegment, 0, true);
        CheckRailroadSegmentContextTreeFindLast(segment0, 0, compositeSegment);

        RailroadSegmentContext secondCompositeSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Composite, true, 165, "", false);
        lineSegment.SetNext(secondCompositeSegment, 0, true);
        CheckRailroadSegmentContextTreeFindLast(segment0, 1, secondCompositeSegment);

        RailroadSegmentContext arcSegment = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -25f, "", false);
        compositeSegment.SetNext(arcSegment, 0, true);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 115f, "", false);
        compositeSegment.SetNext(tempCompositeSegmentToConvert, 1, true);
        CheckRailroadSegmentContextTreeFindLast(segment0, 0, arcSegment);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Line, false, 125, "", false);
        secondCompositeSegment.SetNext(tempCompositeSegmentToConvert, 0, true);

        tempCompositeSegmentToConvert = CreateRailroadSegmentContext(ERailroadSegmentCurveType.Arc, false, -35f, "", false);
        secondCompositeSegment.SetNext(tempCompositeSegmentToConvert, 1, true);
        CheckRailroadSegmentContextTreeFindLast(segment0, 1, tempCompositeSegmentToConvert);
    }

    static void CheckRailroadSegmentContextTreeFindLast(RailroadSegmentContext root, int pathId, RailroadSegmentContext expectedSegment)
    {
        RailroadSegmentContext result = root.LastSegment(pathId);
        Assert.AreEqual(result, expectedSegment);
    }
}
