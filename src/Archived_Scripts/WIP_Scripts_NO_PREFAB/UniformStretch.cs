using UnityEngine;

/// <summary>
/// Update also runs in the editor, so the scale tracks layout changes without entering play mode.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("WELMENIX/Uniform Stretch")]
public class UniformStretch : MonoBehaviour
{
   // Camera to get the sizes from
   public Camera    uiCamera;
   public float     relativeSize = 1f;
   public UIWidget  widgetContainer;
   public UIPanel   panelContainer;

   private Transform mTrans;
   private UIRoot    mRoot;
   private Animation mAnim;
   private Rect      mRect;

   public UniformStretch()
   {
   }

   /// <summary>
   /// Cache the animation component.
   /// </summary>
   void Awake()
   {
      mAnim = GetComponent<Animation>();
      mRect = new Rect();
      mTrans = transform;
   }

   /// <summary>
   /// Find the camera responsible for drawing this object.
   /// </summary>
   void Start()
   {
      // Without an assigned camera, the one drawing this object's layer is used.
      if (uiCamera == null)
      {
         uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
      }

      mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
   }
   
   /// <summary>
   /// Scale uniformly to the height of the target rectangle.
   /// </summary>
   void Update()
   {
      // Don't do anything while an animation is playing
      if (mAnim != null && mAnim.isPlaying) return;
      
      float pixelSizeAdjustment = 1f;

      // Determine the target rectangle in pixels
      if (panelContainer != null)
      {
         if (panelContainer.clipping == UIDrawCall.Clipping.None)
         {
            // An unclipped panel uses the whole screen centred on the origin: 1024x768 gives x
            // -512..512 and y -384..384.
            mRect.xMin = -Screen.width * 0.5f;
            mRect.yMin = -Screen.height * 0.5f;
            mRect.xMax = -mRect.xMin;
            mRect.yMax = -mRect.yMin;
         }
         else
         {
            Vector4 pcr = panelContainer.clipRange;
            // clipRange holds the centre in x,y and the size in z,w. Centre 0,0 with size 200x100
            // gives corner -100,-50.
            mRect.x = pcr.x - pcr.z * 0.5f;
            mRect.y = pcr.y - pcr.w * 0.5f;
            mRect.width = pcr.z;
            mRect.height = pcr.w;
         }
      }
      else if (widgetContainer != null)
      {
         Transform wt = widgetContainer.cachedTransform;
         Vector3 ls = wt.localScale;
         Vector3 lp = wt.localPosition;
         Vector3 size = widgetContainer.relativeSize;
         Vector3 pivotOffset = widgetContainer.pivotOffset;
         pivotOffset.y -= 1f;
         
         pivotOffset.x *= widgetContainer.relativeSize.x * ls.x;
         pivotOffset.y *= widgetContainer.relativeSize.y * ls.y;
         
         mRect.x = lp.x + pivotOffset.x;
         mRect.y = lp.y + pivotOffset.y;
         
         mRect.width = size.x * ls.x;
         mRect.height = size.y * ls.y;
      }
      else if (uiCamera != null)
      {
         mRect = uiCamera.pixelRect;
         
         if(mRoot != null)
         {
            pixelSizeAdjustment = mRoot.pixelSizeAdjustment;
         }
      }
      else return;

      // Calculate the target X and Y sizes
      float bwHeight = mRect.height;
      float bwWidth  = mRect.width;

      // Adjust the dimensions of the screen, at least to match the current setup
      if (pixelSizeAdjustment != 1f && bwHeight > 1f)
      {
         float times = mRoot.activeHeight / bwHeight;

         bwWidth *= times;
         bwHeight *= times;
      }

      // Update the scale
      Vector3 ts = mTrans.localScale;

      // The scale depends only on height, and all three axes get the same value. relativeSize 0.5
      // with height 768 gives 384 on each axis.
      ts.x = relativeSize * bwHeight;
      ts.y = relativeSize * bwHeight;
      ts.z = relativeSize * bwHeight;

      // The transform is written only when the value differs, which matters since this runs every
      // frame, including in the editor.
      if (mTrans.localScale != ts) mTrans.localScale = ts;
   }
}
