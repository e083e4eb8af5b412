/*
 * Contract for objects told when the graphics quality level changes.
 */
using UnityEngine;

public interface IGfxQualityListener 
{
    void ChangeGfxQuality(GfxQualitySettings.GfxQuality quality);
}
