using UnityEngine;

/// <summary>
/// A row of stars showing a tutorial's rating (0 to the number of stars). Lit stars use litSprite, the rest unlitSprite.
/// SyncChildren(true) lights newly earned stars one after another with a little pop.
/// </summary>
public class StarRating : MonoBehaviour
{
    public int rating;

    public UISprite[] stars;
    public string litSprite = "star_on";
    public string unlitSprite = "star_off";
    public float animationInterval = 0.3f;

    private int shownRating = 0;

    public void SyncChildren()
    {
        SyncChildren(false);
    }

    public void SyncChildren(bool animate)
    {
        CancelInvoke("LightNextStar");

        if (animate && rating > shownRating)
        {
            SetStars(shownRating);
            Invoke("LightNextStar", animationInterval);
        }
        else
        {
            SetStars(rating);
        }
    }

    private void LightNextStar()
    {
        SetStars(shownRating + 1);

        if (stars != null && shownRating - 1 < stars.Length && stars[shownRating - 1] != null)
        {
            TweenScale tween = stars[shownRating - 1].GetComponent<TweenScale>();
            if (tween != null)
            {
                tween.Reset();
                tween.Play(true);
            }
        }

        if (shownRating < rating)
        {
            Invoke("LightNextStar", animationInterval);
        }
    }

    private void SetStars(int count)
    {
        shownRating = Mathf.Max(0, count);

        if (stars == null)
        {
            return;
        }

        for (int i = 0; i < stars.Length; i++)
        {
            if (stars[i] != null)
            {
                stars[i].spriteName = (i < shownRating) ? litSprite : unlitSprite;
            }
        }
    }
}
