/*
 * Sizes a RawImage to the largest rectangle with its texture's aspect ratio that fits inside the
 * parent's rect, swapping the bounds when the image is turned 90 or 270 degrees. Start waits one
 * frame for layout and then fits once without arming. With no texture yet, the size becomes 0 by
 * 0. A later call to FitImage() arms fitNow, so Update fits once when a texture appears; after
 * that, fitted stops further fits from Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RawImageFitter : MonoBehaviour
{
    private bool fitted;
    private bool fitNow;

    IEnumerator Start()
    {
        yield return null;

        FitImage(false);
    }

    private void Update()
    {
        // fitted is never cleared, so Update fits at most once per component.
        if (GetComponent<RawImage>().texture != null && !fitted && fitNow)
        {
            FitImage();
        }
    }

    public void FitImage(bool _fitNow = true)
    {
        // Set before the texture check, so a call while the texture is null still arms the fit for
        // Update.
        fitNow = _fitNow;

        RawImage _image = GetComponent<RawImage>();
        float _fitMultiplier = 0;
        float _width = 0;
        float _height = 0;
        
        RectTransform _parentRectTransform = _image.transform.parent.GetComponent<RectTransform>();
        RectTransform _thisRectTransform = _image.GetComponent<RectTransform>();

        if (_image.texture != null)
        {
            if (!_parentRectTransform)
            {
                // Returns before touching the size or fitted, so Update keeps retrying while
                // armed.
                return;
            }

            // Starting from 0 this gives 1, so the full parent bounds are used.
            _fitMultiplier = 1 - _fitMultiplier; // Get final fit multiplier

            float _imageRatio = (float)_image.texture.width / _image.texture.height; // Get image ratio

            Rect _rectTransformAdjusted = new Rect(0, 0, _parentRectTransform.rect.width, _parentRectTransform.rect.height); // Get the parent container's width and height
            // Rounding absorbs float error: 89.9999 becomes 90, and 270 % 180 is also 90, so both
            // quarter turns swap the bounds.
            if (Mathf.RoundToInt(_thisRectTransform.eulerAngles.z) % 180 == 90) //If the image is rotated 90 or 270 degrees...
            {
                //Invert the bounds for the final calculation
                _rectTransformAdjusted.size = new Vector2(_rectTransformAdjusted.height, _rectTransformAdjusted.width); //Invert the bounds
            }

            // For an 800 by 600 parent and a 1920 by 1080 texture (ratio 1.778), height 600 gives
            // width 1066.7. That exceeds 800, so the width becomes 800 and the height 450.
            _height = _rectTransformAdjusted.height * _fitMultiplier;
            _width = _height * _imageRatio;

            if (_width > _rectTransformAdjusted.width * _fitMultiplier)
            { //If it doesn't fit, fallback to use width instead
                _width = _rectTransformAdjusted.width * _fitMultiplier;
                _height = _width / _imageRatio;
            }

            fitted = true;
        }

        // With no texture the values are still 0, so the image collapses to 0 by 0 until a texture
        // is fitted.
        _thisRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _width);
        _thisRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _height);
    }
}
