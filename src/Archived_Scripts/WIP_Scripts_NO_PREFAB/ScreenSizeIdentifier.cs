using UnityEngine;

// Class (non mononbehaviour) to work out what size aspect ratio the screen is
public static class ScreenSizeIdentifier
{
   public enum ScreenAspect
   {
      Tablet, //	1.333		    4:3					1.333
      Phone, 	//	1.6		       (3/2)x1.066 	      1.6
      Wide,  	//	1.7778	       (16:9)				1.7778 
      ExtraWide, // 1.8		       (8:4.5)				1.8
      UltraWide //	2.33333333333324 7:3					2.333
   }
   
   public static ScreenAspect Aspect
   {
      get 
      {
         // Read fresh from the screen on every access, so it follows resizes and rotation.
         float screenAspect = (float)Screen.width / (float)Screen.height;
         // The bounds are exclusive, so a ratio equal to a threshold falls into the lower bucket.
         // For example, exactly 1.6 gives Wide, 1.7 gives ExtraWide and 2.0 gives UltraWide.
         if (screenAspect > (16f/9f))
            return ScreenAspect.UltraWide;
         if (screenAspect > 1.6f)      // Must be > 16:10
            return ScreenAspect.ExtraWide;
         if (screenAspect > 1.5f)      // Must be > 3:2
            return ScreenAspect.Wide;
         if (screenAspect > (4f/3f))   // Must be > 4:3
            return ScreenAspect.Phone;
         
         return ScreenAspect.Tablet;
      }
   }

}
