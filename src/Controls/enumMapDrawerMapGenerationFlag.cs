namespace Welririx.UI.Web.Controls
{

    using System;

    //****************************************************************************
    //	Enum Name:		enumMapDrawerMapGenerationFlag
    //																	
    //	Purpose:		reflecting flags which are allowed during map generation.			
    //																	
    //	Dependencies:	None.
    //****************************************************************************
    public enum enumMapDrawerMapGenerationFlag
    {
        /// <summary>
        /// Plain drawing; also the default value.
        /// </summary>
        Normal,
        /// <summary>
        /// Draws the map zoomed to its full extent.
        /// </summary>
        NormalFullZoom,
        /// <summary>
        /// Two points with the same value give a flat line.
        /// </summary>
        FlatLineComp        // when this flag passed, two points which has same value will return a flat horizontal line for composite chart. 
    }
}
