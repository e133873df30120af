/*
 * Layout self-controller that scales a Text element to fit its parent, setting the Text wrap modes
 * and the ContentSizeFitter for the chosen FitDirection. Property setters and OnEnable mark the
 * layout dirty; the layout system then calls both SetLayout methods, each running the same fitting
 * pass. Single-line fit keeps one line and shrinks the scale until the width fits; multi-line fit
 * wraps the text, resizes the rect to the parent's aspect and shrinks until the height fits.
 * Disabling resets the scale to one.
 */
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [ExecuteInEditMode, RequireComponent(typeof(RectTransform)), RequireComponent(typeof(ContentSizeFitter))]
    public class TextScaler : UIBehaviour, ILayoutSelfController
    {
        public enum FitDirection
        {
            SingleLineFit,
            MultiLineFit,
            NoFit
        }

        [SerializeField] protected FitDirection m_fitDirection;

        [NonSerialized]
        private RectTransform m_Rect;
        [NonSerialized]
        private ContentSizeFitter m_cSize;
        [NonSerialized]
        private Text m_text;

        private DrivenRectTransformTracker m_Tracker;

        [SerializeField]
        protected float m_scaleRelativeToParent = 1f;

        /// <summary>
        /// Upper bound on the resulting local scale; multi-line fit also wraps at the target width
        /// divided by it, so text wraps where it would fit at this scale.
        /// </summary>
        [SerializeField]
        protected float m_maxTextScale = 1f;

        protected TextScaler()
        {}
        

        public FitDirection fitDirection
        {
            get
            {
                return m_fitDirection;
            }
            set
            {
                // Each of the three setters queues a layout rebuild only when SetStruct reports a
                // changed value.
                if (SetPropertyUtility.SetStruct(ref m_fitDirection, value))
                    SetDirty();
            }
        }

        public float scaleRelativeToParent
        {
            get
            {
                return m_scaleRelativeToParent;
            }
            set {
                if (SetPropertyUtility.SetStruct(ref m_scaleRelativeToParent, value))
                    SetDirty();
            }
        }

        public float maxTextScale
        {
            get
            {
                return m_maxTextScale;
            }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_maxTextScale, value))
                    SetDirty();
            }
        }

        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        /// <summary>
        /// Fetched on first use and cached; RequireComponent keeps a ContentSizeFitter on the
        /// object.
        /// </summary>
        public ContentSizeFitter cSize
        {
            get
            {
                if (m_cSize == null)
                    m_cSize = GetComponent<ContentSizeFitter>();
                return m_cSize;
            }
        }

        public Text text
        {
            get
            {
                if (m_text == null)
                    m_text = GetComponent<Text>();
                return m_text;
            }
        }


        protected override void OnEnable()
        {
            SetDirty();
        }

        /// <summary>
        /// Resets the scale so a disabled element is not left shrunk.
        /// </summary>
        protected override void OnDisable()
        {
            m_Tracker.Clear();
            rectTransform.localScale = Vector3.one;
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            Vector2 v = rectTransform.sizeDelta;
            float parentWidth = 0;
            float parentHeight = 0;
            float tempScale = m_maxTextScale;

            RectTransform p;
            if (rectTransform.parent != null)
            {
                // GetComponentInParent starts at the parent itself, so this is normally the direct
                // parent's RectTransform.
                p = rectTransform.parent.GetComponentInParent<RectTransform>();
                // Target size is the parent's rect times m_scaleRelativeToParent, divided by the
                // parent's own scale; e.g. width 400, factor 0.5 and x scale 2 give 100.
                if(p != null)
                    parentWidth = p.rect.width * m_scaleRelativeToParent / p.transform.localScale.x;
                if (p != null)
                    parentHeight = p.rect.height * m_scaleRelativeToParent / p.transform.localScale.y;

                // Example: target width 200 and preferred width 400 give a 400-wide rect and scale
                // min(max, 0.5); preferred width 150 gives a 200-wide rect and the full max scale.
                if (v.x > 0 && m_fitDirection == FitDirection.SingleLineFit)          // one line, prevent compression
                {
					rectTransform.anchorMin = new Vector2(.5f,.5f);
					rectTransform.anchorMax = new Vector2(.5f,.5f);
					rectTransform.anchoredPosition = new Vector2(0, 0);
                    text.horizontalOverflow = HorizontalWrapMode.Overflow;
                    text.verticalOverflow = VerticalWrapMode.Overflow;
                    cSize.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                    cSize.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
					float newWidth = Mathf.Max(parentWidth, LayoutUtility.GetPreferredWidth(rectTransform));
					float newHeight = parentHeight;
					rectTransform.sizeDelta = new Vector2(newWidth, newHeight);
					v = rectTransform.sizeDelta;
                    tempScale = Mathf.Min(tempScale, parentWidth / v.x);
                }
                if (v.y > 0 && m_fitDirection == FitDirection.MultiLineFit)          // multiline, need the wrapping
                {
					rectTransform.anchorMin = new Vector2(.5f,.5f);
					rectTransform.anchorMax = new Vector2(.5f,.5f);
					rectTransform.anchoredPosition = new Vector2(0, 0);
                    text.horizontalOverflow = HorizontalWrapMode.Wrap;
                    text.verticalOverflow = VerticalWrapMode.Overflow;
                    cSize.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                    cSize.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                    // Wrapping at the target width divided by the max scale yields the height the
                    // text needs at that scale.
                    rectTransform.sizeDelta = new Vector2(parentWidth / m_maxTextScale, LayoutUtility.GetPreferredHeight(rectTransform));

					//find the correct scale factor to match the ratio

					float textArea = parentWidth / m_maxTextScale * LayoutUtility.GetPreferredHeight(rectTransform);
					float parentSize = p.sizeDelta.x * p.sizeDelta.y;
					float ratio = textArea / parentSize;
					float sqrtRatio = Mathf.Sqrt(ratio);

					float newWidth = p.sizeDelta.x * sqrtRatio;
					float newHeight = p.sizeDelta.y * sqrtRatio;

					// Never smaller than the target size.
					newWidth = Mathf.Max(newWidth, parentWidth);
					newHeight = Mathf.Max(newHeight, parentHeight);

					rectTransform.sizeDelta = new Vector2(newWidth, newHeight);
					v = rectTransform.sizeDelta;

                    tempScale = Mathf.Min(tempScale, parentHeight / v.y);
                }
                if (m_fitDirection == FitDirection.NoFit)          // no fit
                {
                    text.horizontalOverflow = HorizontalWrapMode.Overflow;
                    text.verticalOverflow = VerticalWrapMode.Overflow;
                    cSize.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                    cSize.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                    // With no fit, the fitter sizes both axes freely and the scale is just
                    // m_maxTextScale.
                    tempScale = m_maxTextScale;
                }
            }

            // Without a parent no branch runs, and the scale is m_maxTextScale.
            rectTransform.localScale = Vector3.one * tempScale;
        }

        /// <summary>
        /// The layout system calls this before SetLayoutVertical, and both run the full fitting
        /// pass.
        /// </summary>
        public void SetLayoutHorizontal()
        {
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        public void SetLayoutVertical()
        {
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(1);
        }
        
        protected void SetDirty()
        {
            // Inactive elements are skipped; OnEnable marks the layout again when they return.
            if (!IsActive())
                return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }
}
