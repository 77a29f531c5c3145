/*
 * Checks the shot-spread math against physics. A unit sphere sits 22 units out along a fixed
 * direction. The analytic hit chance from MathHelper.GetHitChance is compared with the share of
 * 10000 spread raycasts from the origin that hit the sphere. Both percentages go to the log, and
 * nothing else is compared.
 */
using UnityEngine;


using System;

using NUnit.Framework;




[TestFixture]

public class PrimaryWeaponAccuracyTest

{


    [SetUp]

    public void Setup()

    {

    }



    [TearDown]

    public void Fini()

    {

    }



    public void AccuracyTest()

    {

        Vector3 targetDir = new Vector3(5f, 0, 15).normalized;

        float hit = 0f;

        GameObject hitable = new GameObject("hitable");

        // The target's centre lies on the aimed direction, so every miss comes only from the
        // spread that ShuffleDirection applies.
        hitable.transform.position = targetDir * 22f;

        SphereCollider sphere = hitable.AddComponent<SphereCollider>();

        sphere.radius = 1f;

        sphere.center = Vector3.zero;

        float mathHit = MathHelper.GetHitChance(7f, 0.04f, 22f, sphere.radius);

        for (int i = 0; i < 10000; i++)

        {

            Vector3 direction = MathHelper.ShuffleDirection(targetDir, 7f, 0.04f);

            RaycastHit info;

            if (Physics.Raycast(Vector3.zero, direction, out info, 44f))

            {

                if (info.collider.gameObject == hitable)

                {

                    hit += 1f;

                }

            }

        }

        UnityEngine.Object.DestroyImmediate(hitable);

        // Each hit adds 1, so for example 2500 hits out of 10000 logs as 2500 / 10000 × 100 = 25%.
        Debug.Log("MathHit : " + mathHit * 100f + "%.   PhysHit : " + hit / 10000f * 100f + "%");

    }

}
