/*
 * Builds one score marker as a row, laid out left to right: a cone mess, then static messes, then
 * a few animated splats, with a sidewalk under them and a score bubble canvas. Setup clears
 * earlier pieces from its own pool and turns the score into a percent of the location's maximum
 * stack to get the piece counts. It also records the row's Width. For side stacks the bubble
 * starts in side mode, and Update keeps it near the right of the camera view, clamped to the row,
 * until it reaches the row's end.
 */
using UnityEngine;
using UnityEngine.UI;

public class IceCreamScoreStack : MonoBehaviour
{
  public float MessSpacing = 5;
  public float MessAnimSpacing = 3;
  public Vector4 MessOffset = new Vector4(-0.5f, -0.5f, 0.5f, 0.5f);
  public int BaseSortOrder = 0;
  public bool IsTop = true;
  public GameObject MessPrefab;
  public IceCreamMessAnim MessAnimPrefab;
  public Sprite ConeMess;
  public Sprite[] Messes;
  public SpriteRenderer Sidewalk;
  public Canvas ScoreCanvas;
  public Text BestText;
  public Text ScoreNumText;
  public Image ScoreBubble;
  public Image ScoreBubbleSide;

  [EditorReadOnly()]
  public float Width;

  private IceCreamLocation _location;
  private SpawnPool _spawnPool;
  private int _score;
  private float _messXPos = 0;
  private bool _scoreOffScreen = false;
  private float _bubbleXViewOffset = 0.9f;

  public void Setup(IceCreamLocation location, int score, bool isBest, bool isSide)
  {
    _location = location;
    _score = score;
    _messXPos = 0;

    // On the first call the pool is still null, so this only clears the off-screen flag.
    Reset();

    // Each stack creates its pool once and reuses it across Setup calls.
    if (_spawnPool == null)
    {
      _spawnPool = new SpawnPool();
    }

    // spawn cone
    SpawnMess(true);

    // Example: a score of 5 with a DifficultyMaxStackCount of 20 gives 25. Scores above the
    // maximum clamp to 100.
    int scorePercent = Mathf.Clamp(Mathf.CeilToInt((float)score / _location.DifficultyMaxStackCount * 100), 0, 100);

    // With a CutsceneScorePerMess of 8, 25 percent gives 25 / 8 = 3.125, which rounds to 3 messes.
    int numMesses = Mathf.RoundToInt((float)scorePercent / _location.CutsceneScorePerMess);
    for (int i = 0; i < numMesses; i++)
    {
      // spawn it right away
      SpawnMess();
    }

    // Continuing the example, 25 % 8 = 1 halves to 0.5, rounds to 0 and is clamped up to 1. Any
    // non-zero score therefore gets 1 to 3 anims.
    int numMessAnims = Mathf.RoundToInt((float)scorePercent % _location.CutsceneScorePerMess);
    // remaining are anims
    numMessAnims = Mathf.Clamp(Mathf.RoundToInt(numMessAnims * 0.5f), 1, 3);
    if (score == 0)
    {
      // dont spawn anims on farthest score
      numMessAnims = 0;
    }

    // spawn anims with a delay between each
    float wait = 0;
    for (int i = 0; i < numMessAnims; i++)
    {
      // only first is played at beginning, others are played after higher scores make it appear
      SpawnMessAnim(isSide, isSide?0:wait);
      wait += 0.2f;
    }

    // Defaults traced: the cone moves the cursor to 3.75, three messes take it to 18.75 and one
    // anim to 21.75. Width is then 23.25.
    Width = _messXPos + (MessAnimSpacing * 0.5f);

    // The sidewalk is as many units wide as the maximum stack count.
    Sidewalk.size = new Vector2(_location.DifficultyMaxStackCount, Sidewalk.size.y);
    Sidewalk.sortingOrder = BaseSortOrder;

    ScoreCanvas.sortingOrder = BaseSortOrder + 1;
    ScoreNumText.text = score.ToString();
    BestText.gameObject.SetActive(isBest);

    if (isSide)
    {
      _scoreOffScreen = true;
      ScoreBubble.gameObject.SetActive(false);
      ScoreBubbleSide.gameObject.SetActive(true);

      // Cameras wider than 2:1 place the side bubble at 0.85 of the viewport instead of 0.9.
      if (_location.EnvCamera.aspect > 2)
      {
        _bubbleXViewOffset = 0.85f;
      }
      else
      {
        _bubbleXViewOffset = 0.9f;
      }
    }
    else
    {
      _scoreOffScreen = false;
      ScoreBubble.gameObject.SetActive(true);
      ScoreBubbleSide.gameObject.SetActive(false);
      ScoreCanvas.transform.localPosition = new Vector3(Width, 0, 0);
    }
  }

  void Update()
  {
    // keep UI in screen view
    if (_location != null && gameObject.activeInHierarchy)
    {
      if (_scoreOffScreen)
      {
        // This takes a point at _bubbleXViewOffset across and half-way up the view and converts it
        // to this stack's local space.
        Vector3 vp = _location.EnvCamera.ViewportToWorldPoint(new Vector2(_bubbleXViewOffset, 0.5f));

        vp = transform.InverseTransformPoint(vp);

        // start at mess width
        vp.x = Mathf.Clamp(vp.x - 1, 0, Width);

        // flip y
        vp.y = IsTop ? -1.5f : 2;
        vp.z = 0;

        ScoreCanvas.transform.localPosition = vp;

        // flip bubble sorting order
        ScoreCanvas.sortingOrder = IsTop ? 10 : 1;

        // Once the clamped x reaches Width, the bubble is at the row's end. It then stops
        // following the view and switches to the normal bubble at the same spot.
        if (vp.x >= Width)
        {
          // reset back
          _scoreOffScreen = false;
          ScoreBubble.gameObject.SetActive(true);
          ScoreBubbleSide.gameObject.SetActive(false);
          ScoreCanvas.transform.localPosition = new Vector3(Width, 0, 0);
        }
      }
    }
  }

  void SpawnMess(bool isCone = false)
  {
    GameObject mess = _spawnPool.Spawn(MessPrefab.gameObject);
    if (mess)
    {
      mess.transform.SetParent(transform, false);
      // Pieces sit at the running x cursor plus a random offset within MessOffset's x..z and y..w
      // ranges.
      mess.transform.localPosition = new Vector3(
        _messXPos + Random.Range(MessOffset.x, MessOffset.z),
        Random.Range(MessOffset.y, MessOffset.w),
        0
      );

      // The cone advances the cursor by only three quarters of MessSpacing.
      _messXPos += isCone ? MessSpacing * 0.75f : MessSpacing;

      SpriteRenderer sr = mess.GetComponentInChildren<SpriteRenderer>();
      if (sr)
      {
        sr.sprite = isCone ? ConeMess : Messes[Random.Range(0, Messes.Length)];
        // Pieces whose renderer sits at or above local y 0 draw beneath lower ones, at base+2
        // versus base+3.
        sr.sortingOrder = sr.transform.localPosition.y >= 0 ? BaseSortOrder + 2 : BaseSortOrder + 3;
      }
    }
  }

  void SpawnMessAnim(bool animateNow = false, float delay = 0)
  {
    GameObject mess = _spawnPool.Spawn(MessAnimPrefab.gameObject);
    if (mess)
    {
      IceCreamMessAnim anim = mess.GetComponent<IceCreamMessAnim>();
      if (anim)
      {
        anim.transform.SetParent(transform, false);
        anim.transform.localPosition = new Vector3(
          _messXPos + Random.Range(MessOffset.x, MessOffset.z),
          Random.Range(MessOffset.y, MessOffset.w),
          0
        );

        // Anims draw at base+4, above every static mess.
        anim.SpineMesh.sortingOrder = BaseSortOrder + 4;

        // send in env camera for in-view checks
        anim.Setup(_location.EnvCamera);

        _messXPos += MessAnimSpacing;

        // need to auto play animation, so they show messes easier
        anim.Play(animateNow, delay);
      }
    }
  }

  public void Reset()
  {
    if (_spawnPool != null)
    {
      // This clears every piece spawned by earlier Setup calls through this stack's own pool.
      _spawnPool.DestroyAll();
    }

    _scoreOffScreen = false;
  }

  void OnDestroy()
  {
    Reset();
  }
}
