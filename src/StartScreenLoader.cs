/*
 * Reads the StartScreenContent prefab once in the constructor, shuffling advice and loading images
 * and keeping logos in authored order, then hands them out. Each Update call advances advice and
 * image by one, wrapping back to the start, and exposes them through CurrentAdvice and
 * CurrentLoadingScreen. NextLogo consumes logos one at a time until none are left. If the prefab
 * or its StartScreenContext is missing, the lists stay null, so advice reads as empty and images
 * as null.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartScreenLoader
{
    public StartScreenLoader()
    {
        var uiPrefab = Preloader.LoadGameObject("Database/System/StartScreenContent");
        if (uiPrefab == null)
        {
            return;
        }

        var holder = uiPrefab.GetComponent<StartScreenContext>();
        if (holder == null)
        {
            return;
        }

        _adviceList = new List<string>(holder.adviceList);
        MathHelper.RndPermutation(_adviceList);

        _imageList = new List<AsyncLoadImage>(holder.imageArray);
        MathHelper.RndPermutation(_imageList);

        // Not shuffled: logos come out in authored order and are removed as they are taken.
        _screenLogoList = new List<ScreenLogo>(holder.screenLogoArray);

        animationCurveLogo = holder.screenLogoCurve;
        showLogoTime = holder.showTime;
        credits = holder.credits;
    }

    public string CurrentAdvice { get; private set; }

    public AsyncLoadImage CurrentLoadingScreen { get; private set; }

    private int _adviceIndex;

    private int _imageIndex;

    private readonly List<string> _adviceList;
    private readonly List<AsyncLoadImage> _imageList;
    private readonly List<ScreenLogo> _screenLogoList;

    public int ScreenLogosCount
    {
        // Counts the logos still remaining, so the value drops as NextLogo consumes them.
        get { return _screenLogoList == null ? 0 : _screenLogoList.Count; }
    }

    public void Update()
    {
        CurrentAdvice = NextAdvice();
        CurrentLoadingScreen = NextAsyncImage();
    }

    public ScreenLogo NextLogo()
    {
        if (_screenLogoList.Count == 0)
        {
            return null;
        }

        var item = _screenLogoList[0];

        _screenLogoList.Remove(item);

        return item;
    }

    public AnimationCurve animationCurveLogo;
    public float showLogoTime;
    public string credits;

    private string NextAdvice()
    {
        if (_adviceList != null)
        {
            // The index wraps around: with three entries the calls return items 0, 1, 2, then 0
            // again.
            var result = _adviceList[_adviceIndex];
            _adviceIndex++;
            if (_adviceIndex >= _adviceList.Count)
            {
                _adviceIndex = 0;
            }

            return result;
        }

        return string.Empty;
    }

    private AsyncLoadImage NextAsyncImage()
    {
        if (_imageList != null)
        {
            var result = _imageList[_imageIndex];
            _imageIndex++;
            if (_imageIndex >= _imageList.Count)
            {
                _imageIndex = 0;
            }

            return result;
        }

        return null;
    }
}
