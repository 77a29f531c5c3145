/*
 * Unity NUnit tests that time different ways of looping over and deep-copying a large nested
 * object graph, logging elapsed milliseconds rather than asserting on speed. Generate builds a
 * holder of a thousand items from a given random seed, so two calls with the same seed give equal
 * data. CloneSpeedTest copies one such graph through the Clone chain and another through the copy
 * constructors, then uses reference comparisons to check that the copies are new objects. Each
 * nested Clone starts from MemberwiseClone and then replaces every collection, array and nested
 * object with a fresh copy.
 */
using System.Collections.Generic;
using System.Diagnostics;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class CloneTest : BaseTest
{
	
	/// <summary>
	/// Both overrides are empty, so these tests run with no per-test preparation or cleanup.
	/// </summary>
	[SetUp]
	public override void SetupTest()
	{
	}

	[TearDown]
	public override void FinalizeTest()
	{
	}

	[Test]
	public void ForEachSpeedTest()
	{
		int count = 5000000;
		List<DummyStruct> list = new List<DummyStruct>(count);
		for (int i = 0; i < count; i++)
		{
			DummyStruct s = new DummyStruct();
			s.floatValue = s.floatValue2 = s.floatValue3 = Random.value;
			s.intValue = Random.Range(0, 100000);
			list.Add(s);
		}
		
		Stopwatch watch = new Stopwatch();

		watch.Start();
		// DummyStruct is a class, so this lambda and the loops below change the objects held in
		// the list, not copies of them.
		list.ForEach(s=> s.floatValue = s.intValue);
		watch.Stop();
		UnityEngine.Debug.Log("List.ForEach Estimated " + watch.ElapsedMilliseconds);
		
		watch = new Stopwatch();
		watch.Start();
		for (int i = 0; i < count; i++)
		{
			list[i].floatValue2 = list[i].intValue;
		}
		watch.Stop();
		UnityEngine.Debug.Log("For Estimated " + watch.ElapsedMilliseconds);
		
		watch = new Stopwatch();
		watch.Start();
		foreach (var s in list)
		{
			s.floatValue2 = s.intValue;
		}
		watch.Stop();
		UnityEngine.Debug.Log("For each Estimated " + watch.ElapsedMilliseconds);
	}	
	
	[Test]
	public void CloneSpeedTest()
	{
		// The current seed is read once and reused, so every Generate call inside the loop
		// rebuilds the same data.
		int seed = Random.seed;

		for (int i = 0;i < 10;i++)
		{
			DummyStructHolder holder = Generate(seed);		
			Stopwatch watch = new Stopwatch();
			watch.Start();
			DummyStructHolder clone = holder.Clone();
			watch.Stop();
			
			// These reference checks confirm that the clone owns new objects at each level:
			// holder, list, item, dictionary, inner object and byte array.
			Assert.IsTrue(clone.list.Count == holder.list.Count);
			Assert.IsTrue(clone != holder);
			Assert.IsTrue(clone.list != holder.list);
			Assert.IsTrue(clone.list[0] != holder.list[0]);
			Assert.IsTrue(clone.list[0].dicSctruct != holder.list[0].dicSctruct);
			Assert.IsTrue(clone.list[0].struct2 != holder.list[0].struct2);
			Assert.IsTrue(clone.list[0].struct2.bArr != holder.list[0].struct2.bArr);

			// A second graph from the same seed is copied by constructor, so both timings start
			// from equal data and the counts can be compared across the two copies.
			DummyStructHolder ctorHolder = Generate(seed);
			
			Stopwatch watch2 = new Stopwatch();
			watch2.Start();
			DummyStructHolder cloneCtor = new DummyStructHolder(ctorHolder);
			watch2.Stop();
			
			Assert.IsTrue(cloneCtor.list.Count == ctorHolder.list.Count);
			Assert.IsTrue(cloneCtor.list != ctorHolder.list);
			Assert.IsTrue(clone.list.Count == cloneCtor.list.Count);
			Assert.IsTrue(clone.list[0].struct1.Count == cloneCtor.list[0].struct1.Count);

			UnityEngine.Debug.Log("CONSTRUCTOR Estimated " + watch2.ElapsedMilliseconds + "       CLONE Estimated " + watch.ElapsedMilliseconds);
		}
	}


	private static DummyStructHolder Generate(int seed)
	{
		// Resetting the seed makes the random sequence, and so the generated graph, repeat for the
		// same seed.
		Random.seed = seed;
		DummyStructHolder holder = new DummyStructHolder();
		holder.list = new List<DummyStruct>();
		for (int i = 0; i < 1000; i++)
		{
			DummyStruct s1 = new DummyStruct();
			s1.intValue = Random.Range(0, 1000);
			s1.floatValue = Random.value;
			s1.struct1 = new List<InnerStruct>();
			for (int j = 0; j < Random.Range(100, 200); j++)
			{
				InnerStruct st = new InnerStruct();
				st.innerString = Random.value.ToString();
				int count = Random.Range(100, 500);
				st.bArr = new byte[count];
				for (int k = 0; k < count; k++)
				{
					// Random.Range with int arguments excludes the upper bound, so these bytes
					// fall between 0 and 254.
					st.bArr[k] = (byte)Random.Range(0, 255);
				}
				s1.struct1.Add(st);
			}
			s1.struct2 = new InnerStruct();
			int holderCount = Random.Range(60, 100);
			s1.struct2.bArr = new byte[holderCount];
			for (int j = 0; j < holderCount; j++)
			{
				s1.struct2.bArr[j] = (byte)Random.Range(0, 255);
			}
			s1.struct2.innerString = "custom string  " + Random.Range(0, 255);
			s1.dicSctruct = new Dictionary<int, InnerStruct2>();
			int dicCount = Random.Range(60, 100);
			for (int i1 = 0; i1 < dicCount; i1++)
			{
				InnerStruct2 st = new InnerStruct2();
				int count = Random.Range(30, 150);
				st.intArray = new int[count];
				st.vari = Random.value;
				for (int j = 0; j < count; j++)
				{
					st.intArray[j] = Random.Range(-5000, 5000);
				}
				s1.dicSctruct.Add(i1, st);
			}
			holder.list.Add(s1);
		}
		return holder;
	}
    

    [System.Serializable]
    private class DummyStructHolder
    {
        public List<DummyStruct> list;

        public DummyStructHolder() { }

        public DummyStructHolder(DummyStructHolder reference)
        {
            // The list is pre-sized to the source count, and each item is copied through the
            // DummyStruct copy constructor.
            list = new List<DummyStruct>(reference.list.Count);
            for (int i = 0, n = reference.list.Count ;i < n;i++)
            {
                list.Add(new DummyStruct(reference.list[i]));
            }
        }

        public DummyStructHolder Clone()
        {
            // MemberwiseClone copies all fields, then the list reference is replaced so the clone
            // does not share it with the source.
            DummyStructHolder ds = (DummyStructHolder)MemberwiseClone();
            ds.list = new List<DummyStruct>(list.Count);
            for (int i = 0, n = list.Count; i < n; i++)
            {
                ds.list.Add(list[i].Clone());
            }
            return ds;
        }
    }

	[System.Serializable]
	private class DummyStruct
	{
		public int intValue;
		public float floatValue;
		public float floatValue2;
		public float floatValue3;

		public List<InnerStruct> struct1;
		public InnerStruct struct2;
		public Dictionary<int, InnerStruct2> dicSctruct;

        public DummyStruct() { }

        /// <summary>
        /// Unlike Clone, this copies only intValue and floatValue among the numbers, and struct1
        /// gets a new list holding the same InnerStruct objects as the source; struct2 and the
        /// dictionary values are copied.
        /// </summary>
        public DummyStruct(DummyStruct reference)
        {
            intValue = reference.intValue;
            floatValue = reference.floatValue;
            struct1 = new List<InnerStruct>(reference.struct1.Count);
            for (int i = 0, n = reference.struct1.Count; i < n; i++)
            {
                struct1.Add(reference.struct1[i]);
            }
            struct2 = new InnerStruct(reference.struct2);
            dicSctruct = new Dictionary<int, InnerStruct2>();
            foreach (var pair in reference.dicSctruct)
            {
                dicSctruct.Add(pair.Key, new InnerStruct2(pair.Value));
            }
        }

        public DummyStruct Clone()
        {
            // After the memberwise copy, struct1, struct2 and dicSctruct are rebuilt so that no
            // inner object, list, dictionary or array is shared with the source; the int keys copy
            // by value.
            DummyStruct ds = (DummyStruct)MemberwiseClone();
            ds.struct1 = new List<InnerStruct>(struct1.Count);
            for (int i = 0, n = struct1.Count; i < n; i++)
            {
                ds.struct1.Add(struct1[i].Clone());
            }
            ds.struct2 = struct2.Clone();
            ds.dicSctruct = new Dictionary<int, InnerStruct2>();
            foreach (var pair in dicSctruct)
            {
                ds.dicSctruct.Add(pair.Key, pair.Value.Clone());
            }
            return ds;
        }
	}
	
	[System.Serializable]
	private class InnerStruct
	{
		public string innerString;
		public byte[] bArr;

        public InnerStruct()
        {
            
        }

        public InnerStruct(InnerStruct reference)
        {
            innerString = reference.innerString;
            // The string reference is reused, while the byte array is copied into a new array of
            // equal length.
            bArr = new byte[reference.bArr.Length];
            System.Array.Copy(reference.bArr, bArr, reference.bArr.Length);
        }

        public InnerStruct Clone()
        {
            InnerStruct ds = (InnerStruct)MemberwiseClone();
            ds.bArr = new byte[bArr.Length];
            System.Array.Copy(bArr, ds.bArr, bArr.Length);
            return ds;
        }
    }

    [System.Serializable]
    private class InnerStruct2
    {
        public float vari;
        public int[] intArray;

        public InnerStruct2()
        {

        }

        public InnerStruct2(InnerStruct2 reference)
        {
            vari = reference.vari;
            intArray = new int[reference.intArray.Length];
            System.Array.Copy(reference.intArray, intArray, reference.intArray.Length);
        }

        public InnerStruct2 Clone()
        {
            // vari is already copied by MemberwiseClone, so only intArray needs a new array.
            InnerStruct2 ds = (InnerStruct2)MemberwiseClone();
            ds.intArray = new int[intArray.Length];
            System.Array.Copy(intArray, ds.intArray, intArray.Length);
            return ds;
        }
    }
}
