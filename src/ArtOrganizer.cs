/*
 * Builds and serves the in-memory catalog of coloring books, coloring pages and saved artwork.
 * Initialization reads book and page data from the DataHub, links each page to every book that
 * shares one of its tags, adds user-created pages, and reads save files from disk to stamp pages
 * with a thumbnail and a UTC tick timestamp. It then derives the new-release, recently-saved and
 * book order lists and the free-draw save list. The Books, Pages and Tags dictionaries are shared
 * state that later steps and the public getters index into, so books must load before pages, and
 * pages before any save lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using GameTools;

#region Data Objects

/// <summary>
/// One entry in the artwork history. LastUpdated holds UTC ticks, as produced by DateTimeToLong or
/// the pet portrait file time, so entries of every ArtType sort against each other.
/// </summary>
[Serializable]
public class ArtWorkSaveInfo
{
  public string PageId;
  public long LastUpdated;
  public Sprite Thumb;
  public ArtType Type;

  public ArtWorkSaveInfo(string id, long date, Sprite thumb, ArtType type)
  {
    PageId = id;
    LastUpdated = date;
    Thumb = thumb;
    Type = type;
  }
}

/// <summary>
/// Book built from data. Pages starts empty and is filled by ArtOrganizer from tag matches and user
/// pages, and Cover stays null until LoadBookCovers loads the texture named by AssetName.
/// </summary>
public class ColoringBook
{
  public string Id;
  public string Name;
  public int Release;
  public HashSet<string> PageTags = new HashSet<string>();
  public string AssetName;
  public Sprite Cover;
  public List<string> Pages = new List<string>();

  public ColoringBook(ColoringBookData data)
  {
    // Copying into a HashSet collapses any repeated tag.
    for (int i = 0; i < data.PageTags.Count; ++i)
      PageTags.Add(data.PageTags[i]);

    Release = data.ReleaseDay;
    AssetName = data.Cover;
    Name = data.Name;
    Id = data.Id;
  }
}

/// <summary>
/// Page entry plus its optional save state. SaveThumb, SaveDate and HasSave are set or cleared as a
/// group by AddArtWorkSave and ClearArtWorkSave.
/// </summary>
public class ColoringPage
{
  public HashSet<ColoringPageFeature> Features;
  public string Id;
  public string Thumb;
  public string Asset;
  public bool Vector;
  public string RegionsAsset;
  public string Name;
  public int Release;

  public Sprite SaveThumb;
  public long SaveDate;
  private bool _hasSave;

  public bool UserGenerated;

  public ColoringPage(ColoringPageData data)
  {
    Features = new HashSet<ColoringPageFeature>();
    for (int i = 0; i < data.Features.Count; ++i)
      Features.Add((ColoringPageFeature)data.Features[i]);

    Thumb = data.PageThumb;
    Asset = data.PageAsset;
    RegionsAsset = data.RegionsAsset;
    Name = data.Name;
    Release = data.ReleaseDay;
    Id = data.Id;
    Vector = data.Vector;
  }

  /// <summary>
  /// Placeholder page. LoadCustomPages starts from this and overwrites Id, Thumb and the asset
  /// fields.
  /// </summary>
  public ColoringPage()
  {
    Id = "Unknown";
    Name = "Missing";
    Thumb = "ColoringPage_00";
  }

  public bool HasSave { get { return _hasSave; } }

  /// <summary>
  /// Returns 0 for pages without a save, so sorting by this value puts every unsaved page before
  /// any saved one, and FindRecentSaves uses &gt; 0 to drop them.
  /// </summary>
  public long LastUpdate
  {
    get
    {
      if (_hasSave == true)
      {
        return SaveDate;
      }
      return 0;
    }
  }

  /// <summary>
  /// A later call overwrites the previous thumbnail and date, so only the most recent save is kept.
  /// </summary>
  public void AddArtWorkSave(Sprite thumbnail, long date)
  {
    SaveThumb = thumbnail;
    SaveDate = date;
    _hasSave = true;
  }

  public void ClearArtWorkSave()
  {
    SaveThumb = null;
    SaveDate = 0;
    _hasSave = false;
  }
}

#endregion

public class ArtOrganizer : ManagerBase
{
  /// <summary>
  /// Keyed by book id; only books marked Active in the data are present.
  /// </summary>
  private Dictionary<string, ColoringBook> Books;
  /// <summary>
  /// Keyed by page id and holds both data-defined and user-created pages. Dictionary.Add throws if
  /// two pages share an id.
  /// </summary>
  private Dictionary<string, ColoringPage> Pages;
  private Dictionary<string, List<string>> Tags;    // Map of Tag to List of Book Ids.

  /// <summary>
  /// Free-draw saves, held apart from Pages because they have no ColoringPage entry.
  /// </summary>
  private List<ArtWorkSaveInfo> FreeDrawPages;

  /// <summary>
  /// Copied from the page data's FeaturedPages list. GetCurrentFeatures hands out this same list.
  /// </summary>
  private List<string> FeaturedPages;
  /// <summary>
  /// Page ids ordered newest release first, capped at NewReleaseMinBalance.
  /// </summary>
  private List<string> NewReleases;
  /// <summary>
  /// Ids of pages that have a save, most recently saved first.
  /// </summary>
  private List<string> RecentPages;
  /// <summary>
  /// Book ids in the order returned by GetBookIdsInOrder.
  /// </summary>
  private List<string> BookOrder;

  int Today = 10;

  public ArtOrganizer()
  {
    Books = new Dictionary<string, ColoringBook>();
    Pages = new Dictionary<string, ColoringPage>();
    Tags = new Dictionary<string, List<string>>();

    FreeDrawPages = new List<ArtWorkSaveInfo>();

    FeaturedPages = new List<string>();
    NewReleases = new List<string>();
    RecentPages = new List<string>();
    BookOrder = new List<string>();
  }

  #region ManagerBase
  /// <summary>
  /// Runs every load step synchronously and yields once at the end. Order matters: LoadBooks fills
  /// Tags before LoadPages and LoadCustomPages attach pages to books through it, and
  /// FindRecentSaves needs the save state those two steps read from disk.
  /// </summary>
  public override IEnumerator RunInitialization()
  {
    Debug.Log("Initializing Art Organizer");

    LoadBooks();
    LoadPages();

    LoadCustomPages();

    FindRecentSaves();

    SortBooks();

    LoadFreeDrawPages();

    Debug.Log(ToString());

    InitState = InitState.Initialized;
    yield return null;
  }

  /// <summary>
  /// Only marks setup complete; all loading happens in RunInitialization and RunAssetLoad.
  /// </summary>
  public override IEnumerator RunSetup()
  {
    InitState = InitState.Complete;
    yield return null;
  }

  /// <summary>
  /// Replaces every collection before rerunning initialization. The load steps add to the
  /// dictionaries with Add and would throw on ids already present.
  /// </summary>
  public override IEnumerator Reset(Action<string> _finished = null)
  {
    Debug.Log("Reset Art Organizer");

    Books = new Dictionary<string, ColoringBook>();
    Pages = new Dictionary<string, ColoringPage>();
    Tags = new Dictionary<string, List<string>>();

    FreeDrawPages = new List<ArtWorkSaveInfo>();

    FeaturedPages = new List<string>();
    NewReleases = new List<string>();
    RecentPages = new List<string>();
    BookOrder = new List<string>();

    yield return StartCoroutine(RunInitialization());
  }

  /// <summary>
  /// Covers load only for books already in Books, so initialization has to run first.
  /// </summary>
  public override IEnumerator RunAssetLoad()
  {
    yield return StartCoroutine(LoadBookCovers());
  }

  #endregion

  #region Initialization
  /// <summary>
  /// Synchronous version of 'RunInitialization'. For Debugging purposes only.
  /// </summary>
  public void Initialize()
  {
    // Same steps and order as RunInitialization but leaves InitState untouched. It does not clear
    // the collections first, so it expects a freshly constructed organizer.
    Debug.Log("Initializing Art Organizer");

    LoadBooks();
    LoadPages();

    LoadCustomPages();

    FindRecentSaves();

    SortBooks();

    LoadFreeDrawPages();

    Debug.Log(ToString());
  }

  /// <summary>
  /// Skips inactive books entirely, so neither Books nor Tags ever refers to them. That lets
  /// LoadPages index Books by any id found in Tags.
  /// </summary>
  private void LoadBooks()
  {
    ColoringBooksData books = Managers.DataHub.GetData<ColoringBooksData>();
    // Missing or empty data logs an error and leaves the catalog without books, so later steps
    // attach no pages to any book.
    if (books == null || books.Books.Count == 0)
    {
      Debug.LogError("Could not find Books Data.");
      return;
    }

    for (int i = 0; i < books.Books.Count; ++i)
    {
      ColoringBookData book = books.Books[i];
      if (book.Active == false)
        continue;

      ColoringBook ColoringBook = new ColoringBook(book);
      // Dictionary.Add throws on a repeated book id.
      Books.Add(book.Id, ColoringBook);

      // Registers this book under each of its tags, creating the tag's list on first use. For
      // example, books A and B both tagged Animals give Tags[Animals] = [A, B].
      for (int j = 0; j < book.PageTags.Count; ++j)
      {
        if (!Tags.ContainsKey(book.PageTags[j]))
          Tags.Add(book.PageTags[j], new List<string>());

        Tags[book.PageTags[j]].Add(book.Id);
      }
    }
  }

  /// <summary>
  /// Starts one asynchronous load per book through a CoroutineJoin and waits for all of them; each
  /// callback sets only its own book's Cover.
  /// </summary>
  private IEnumerator LoadBookCovers()
  {
    CoroutineJoin subtaskJoin = new CoroutineJoin(this);
    foreach (ColoringBook book in Books.Values)
    {
      subtaskJoin.StartSubtask(
          Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(book.AssetName,
          false,
          (tex) =>
          {
            if(tex != null)
            {
              // The sprite covers the whole texture with a centered pivot.
              Sprite Cover = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
              book.Cover = Cover;
            }
            else
            {
              // A missing texture leaves that book's Cover null and does not stop the other loads.
              Debug.LogError("Coloring Book Cover not found: " + book.AssetName);
            }
          }));
    }

    yield return subtaskJoin.WaitForAll();
    Debug.Log("Load Book Covers Complete.");
  }

  private void LoadPages()
  {
    ColoringPagesData pages = Managers.DataHub.GetData<ColoringPagesData>();
    if (pages == null || pages.Pages.Count == 0)
    {
      Debug.LogError("Could not find Pages Data.");
      return;
    }

    HashSet<string> pageFeaturesLookup = new HashSet<string>();
    for (int i = 0; i < pages.FeaturedPages.Count; ++i)
    {
      pageFeaturesLookup.Add(pages.FeaturedPages[i]);
    }

    // Pages are kept sorted by ReleaseDay ascending as they are inserted, so the newest releases
    // end up at the tail.
    LinkedList<ColoringPageData> newest = new LinkedList<ColoringPageData>();
    for (int i = 0; i < pages.Pages.Count; ++i)
    {
      ColoringPage coloringPage = new ColoringPage(pages.Pages[i]);
      Pages.Add(pages.Pages[i].Id, coloringPage);

      // Reads any save file and thumbnail on disk for this page id and stamps the page with them.
      LoadArtWorkSaveHistory(coloringPage);

      for (int j = 0; j < pages.Pages[i].Tags.Count; ++j)
      {
        // Tags with no active book are ignored. For a matching tag the page id goes to every book
        // under it, and the Contains check keeps it from being added twice when a page shares
        // several tags with the same book.
        if (Tags.ContainsKey(pages.Pages[i].Tags[j]) == true)
        {
          string tag = pages.Pages[i].Tags[j];
          for (int k = 0; k < Tags[tag].Count; ++k)
          {
           string bookId = Tags[tag][k];
           if (Books[bookId].Pages.Contains(pages.Pages[i].Id) == false)
            {
              Books[bookId].Pages.Add(pages.Pages[i].Id);
            }
          }
        }
      }

      // Save New Releases info
      // Insert new page in 'newest' list.
      if (newest.First == null || pages.Pages[i].ReleaseDay < newest.First.Value.ReleaseDay)
      {
        newest.AddFirst(pages.Pages[i]);
        continue;
      }
      // Insertion sort into the linked list: with release days 3, 7, 5 arriving in that order, 3
      // goes first, 7 walks past 3 to the end, and 5 stops at 7 and is inserted before it, giving
      // 3, 5, 7. Equal days go before the first existing equal entry.
      bool added = false;
      LinkedListNode<ColoringPageData> curNode = newest.First;
      while (curNode != null && pages.Pages[i].ReleaseDay > curNode.Value.ReleaseDay)
      {
        curNode = curNode.Next;
        if (curNode == null)
        {
          newest.AddLast(pages.Pages[i]);
          added = true;
          break;
        }
      }
      if (added == false)
      {
        newest.AddBefore(curNode, pages.Pages[i]);
      }
    }

    // Walks back from the newest release, taking at most NewReleaseMinBalance ids. With days 3, 5,
    // 7 and a count of 2, NewReleases holds the ids for 7 then 5; a count of zero or less leaves
    // it empty.
    LinkedListNode<ColoringPageData> recentNode = newest.Last;
    for (int i = 0; i < pages.NewReleaseMinBalance && recentNode != null; ++i)
    {
      NewReleases.Add(recentNode.Value.Id);
      recentNode = recentNode.Previous;
    }

    // A copy of the data list, so later changes to it do not touch the page data.
    FeaturedPages = new List<string>(pages.FeaturedPages);
  }

  /// <summary>
  /// Merges saved coloring pages, free-draw saves and, optionally, pet portraits into one list
  /// sorted by LastUpdated ascending, oldest first; all timestamps are UTC ticks, so they compare
  /// directly. Pages without a save are skipped. Each call rebuilds the list and, with portraits,
  /// reads their files from disk again.
  /// </summary>
  public LinkedList<ArtWorkSaveInfo> GetArtWorkInfo(bool petPortraits = true, bool printToConsole = false)
  {
    LinkedList<ArtWorkSaveInfo> maxSaves = new LinkedList<ArtWorkSaveInfo>();
    foreach (ColoringPage page in Pages.Values)
    {
      if (page.HasSave == false)
        continue;
      ArtWorkSaveInfo artSaveInfo = new ArtWorkSaveInfo(page.Id, page.LastUpdate, page.SaveThumb, ArtType.ColoringArt);
      OrderedInsert(artSaveInfo, maxSaves);
    }

    //Add Free Draw Pages
    for (int i = 0; i < FreeDrawPages.Count; i++)
    {
      OrderedInsert(FreeDrawPages[i], maxSaves);
    }

    // Debug output only; it does not change the result.
    if (printToConsole)
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("RECENT PAGE SAVES:");
      for (LinkedListNode<ArtWorkSaveInfo> save = maxSaves.First; save != null; save = save.Next)
      {
        DateTime lastUpdate = LongToDateTime(save.Value.LastUpdated);
        sb.AppendLine("Page: " + save.Value.PageId + " - Updated on: " + lastUpdate.ToString());
      }
      Debug.Log(sb);
    }

    if (petPortraits)
    {
      // insert portraits
      List<ArtWorkSaveInfo> petPortraitsList = LoadPetPortraits();

      for (int i = 0; i < petPortraitsList.Count; i++)
      {
        // Same ascending placement as OrderedInsert, written inline. An empty list gives a null
        // first node, which the final branch handles by appending.
        LinkedListNode<ArtWorkSaveInfo> curNode = maxSaves.First;
        bool added = false;
        while (curNode != null && petPortraitsList[i].LastUpdated > curNode.Value.LastUpdated)
        {
          curNode = curNode.Next;
          if (curNode == null)
          {
            maxSaves.AddLast(petPortraitsList[i]);
            added = true;
            break;
          }
        }
        if (curNode != null && added == false)
        {
          maxSaves.AddBefore(curNode, petPortraitsList[i]);
        }
        else if (added == false)
        {
          maxSaves.AddLast(petPortraitsList[i]);
        }
      }
    }

    return maxSaves;
  }

  /// <summary>
  /// Looks for one PNG per pet under the PetPortraits folder of Data.PDP_PATH. Pets without a file,
  /// or whose sprite comes back null, are skipped.
  /// </summary>
  private List<ArtWorkSaveInfo> LoadPetPortraits()
  {
    List<ArtWorkSaveInfo> petPortaitsList = new List<ArtWorkSaveInfo>();
    for (int i = 0; i < Managers.PetBuilder.PetsList.Count; i++)
    {
      string petId = Managers.PetBuilder.PetsList[i].Id;
      string portraitPath = Path.Combine(Data.PDP_PATH, "PetPortraits/" + petId + ".png");
      if (File.Exists(portraitPath) == false)
      {
        continue;
      }

      Sprite petThumb = CreateSpriteFromFile(portraitPath);
      if (petThumb == null)
      {
        continue;
      }

      FileInfo fileInfo = new FileInfo(portraitPath);
      // Refresh rereads the file's attributes so the write time reflects the current file.
      fileInfo.Refresh();
      //Using UTC, so add 'ToUniversalTime' here
      long lastUpdate = fileInfo.LastWriteTimeUtc.ToUniversalTime().Ticks;

      ArtWorkSaveInfo portraitSaveInfo = new ArtWorkSaveInfo(petId, lastUpdate, petThumb, ArtType.PetPhoto);
      petPortaitsList.Add(portraitSaveInfo);
    }

    return petPortaitsList;
  }

  /// <summary>
  /// Keeps the list ascending by LastUpdated: a new entry goes before the first node that is not
  /// older, or at the end. With times 10, 20, 30, inserting 25 walks past 10 and 20, stops at 30
  /// and lands before it; inserting 20 stops at the existing 20 and goes in front of it.
  /// </summary>
  private void OrderedInsert(ArtWorkSaveInfo page, LinkedList<ArtWorkSaveInfo> list)
  {
    if (list.First == null || page.LastUpdated < list.First.Value.LastUpdated)
    {
      list.AddFirst(page);
      return;
    }
    bool added = false;
    LinkedListNode<ArtWorkSaveInfo> curNode = list.First;
    while (curNode != null && page.LastUpdated > curNode.Value.LastUpdated)
    {
      curNode = curNode.Next;
      if (curNode == null)
      {
        list.AddLast(page);
        added = true;
        break;
      }
    }
    if (added == false)
    {
      list.AddBefore(curNode, page);
    }
  }

  /// <summary>
  /// Sorts every page by LastUpdate with the same insertion scheme, then reads from the newest end,
  /// so RecentPages is newest first. Unsaved pages score 0, sort first, and are dropped by the &gt;
  /// 0 check. It appends without clearing, relying on Reset to supply an empty list.
  /// </summary>
  private void FindRecentSaves()
  {
    // Insert new page in 'newest' list.
    LinkedList<ColoringPage> sortedSaves = new LinkedList<ColoringPage>();
    foreach (ColoringPage page in Pages.Values)
    {
      if (sortedSaves.First == null || page.LastUpdate < sortedSaves.First.Value.LastUpdate)
      {
        sortedSaves.AddFirst(page);
        continue;
      }
      bool added = false;
      LinkedListNode<ColoringPage> curNode = sortedSaves.First;
      while (curNode != null && page.LastUpdate > curNode.Value.LastUpdate)
      {
        curNode = curNode.Next;
        if (curNode == null)
        {
          sortedSaves.AddLast(page);
          added = true;
          break;
        }
      }
      if (added == false)
      {
        sortedSaves.AddBefore(curNode, page);
      }
    }

    for (LinkedListNode<ColoringPage> save = sortedSaves.Last; save != null; save = save.Previous)
    {
      if (save.Value.LastUpdate > 0)
        RecentPages.Add(save.Value.Id);
    }
  }

  /// <summary>
  /// No sort key is applied: BookOrder takes the ids in the order Books enumerates them. Clearing
  /// first keeps repeated calls from duplicating ids.
  /// </summary>
  private void SortBooks()
  {
    BookOrder.Clear();
    foreach (ColoringBook book in Books.Values)
    {
      BookOrder.Add(book.Id);
    }
  }

  #endregion

  #region Custom Pages
  /// <summary>
  /// Each user-created page file becomes a page whose id is the file name without extension and
  /// whose Asset is the full path. It is added to Pages, given any save found on disk, and appended
  /// to every book tagged CreateAPage. A file name equal to an existing page id makes Pages.Add
  /// throw.
  /// </summary>
  private void LoadCustomPages()
  {
    List<string> customPages = new List<string>();

    ColoringSerialization.GetUserCreatedPageFiles(customPages);
    foreach (string path in customPages)
    {
      string id = Path.GetFileNameWithoutExtension(path);
      string thumbnail = ColoringSerialization.GetUserCreatedPageThumbnailPath(id);

      ColoringPage coloringPage = new ColoringPage();
      coloringPage.Id = id;
      coloringPage.Asset = path;
      coloringPage.Vector = false;
      coloringPage.Thumb = thumbnail;
      coloringPage.UserGenerated = true;

      Pages.Add(coloringPage.Id, coloringPage);

      LoadArtWorkSaveHistory(coloringPage);

      // Add User Saved Pages to 'Create-A-Page' tagged Books.
      string customPageTag = "CreateAPage";
      // Without an active CreateAPage book the page stays in Pages but belongs to no book.
      if (Tags.ContainsKey(customPageTag) == true)
      {
        for (int i = 0; i < Tags[customPageTag].Count; ++i)
        {
          string bookId = Tags[customPageTag][i];
          Books[bookId].Pages.Add(coloringPage.Id);
        }
      }
    }
  }
  #endregion

  #region Free Draw Pages
  /// <summary>
  /// Walks backwards so RemoveAt does not shift entries not yet checked. Every entry with the id is
  /// removed, and the file is deleted only for matching entries, so an unknown id deletes nothing.
  /// </summary>
  public void DeleteFreeDrawPage(string id, bool removeFile)
  {
    for (int i = FreeDrawPages.Count - 1; i >= 0; --i)
    {
      if (FreeDrawPages[i].PageId == id)
      {
        if (removeFile)
        {
          RemoveArtWorkSaveFile(id, ArtType.FreeDrawArt);
        }
        FreeDrawPages.RemoveAt(i);
      }
    }
  }

  /// <summary>
  /// Rebuilds FreeDrawPages from the free-draw files found, in the order they are listed. Files
  /// whose art or thumbnail is missing are left out by the null check.
  /// </summary>
  private void LoadFreeDrawPages()
  {
    FreeDrawPages.Clear();

    List<string> fdrawSaves = new List<string>();
    ColoringSerialization.GetFreeDrawFiles(fdrawSaves);
    foreach (string path in fdrawSaves)
    {
      string id = Path.GetFileNameWithoutExtension(path);
      string thumbnail = ColoringSerialization.GetThumbnailPath(id);

      ArtWorkSaveInfo info = CreateArtWorkSaveFile(id, path, thumbnail, ArtType.FreeDrawArt);
      if (info != null)
        FreeDrawPages.Add(info);
    }
  }

  /// <summary>
  /// Drops any earlier entry with the same id, then inserts the new save before the first entry
  /// whose LastUpdated is not later than its own. For example, times 30, 20, 10 plus a new 25 give
  /// index 1 and 30, 25, 20, 10. An empty list gives index -1, and the save goes in at position 0.
  /// </summary>
  private void ReplaceFreeDrawPage(ArtWorkSaveInfo saveInfo)
  {
    // Find and Remove Old Save
    for (int i = FreeDrawPages.Count - 1; i >= 0; --i)
    {
      if (FreeDrawPages[i].PageId == saveInfo.PageId)
      {
        FreeDrawPages.RemoveAt(i);
      }
    }

    // Add newly saved file.
    int index = FreeDrawPages.Count - 1;
    for (int i = 0; i < FreeDrawPages.Count; ++i)
    {
      if (FreeDrawPages[i].LastUpdated <= saveInfo.LastUpdated)
      {
        index = i;
        break;
      }
    }
    if (index == -1)
      FreeDrawPages.Insert(0, saveInfo);
    else
      FreeDrawPages.Insert(index, saveInfo);
  }

  #endregion

  #region Helper Functions
  /// <summary>
  /// Returns null for an empty path or a missing file. Otherwise it reads the bytes into a texture
  /// that LoadImage resizes to the image, then wraps the whole image in a sprite with a centered
  /// pivot, 100 pixels per unit and a full-rect mesh. The file is read again on every call.
  /// </summary>
  public Sprite CreateSpriteFromFile(string imagePath)
  {
    if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
      return null;
    Texture2D spriteTexture = new Texture2D(0, 0);
    byte[] imageBytes = File.ReadAllBytes(imagePath);
    spriteTexture.LoadImage(imageBytes);
    Rect imageRect = new Rect(0, 0, spriteTexture.width, spriteTexture.height);
    Vector2 imagePivot = new Vector2(0.5f, 0.5f);
    float pixelsPerUnit = 100;
    Sprite sprite = Sprite.Create(spriteTexture, imageRect, imagePivot, pixelsPerUnit, 0, SpriteMeshType.FullRect, new Vector4(0, 0, 0, 0));
    return sprite;
  }

  /// <summary>
  /// Converts to UTC before taking ticks so every stored timestamp shares one time base.
  /// </summary>
  private long DateTimeToLong(DateTime dateTime)
  {
    return dateTime.ToUniversalTime().Ticks;
  }

  /// <summary>
  /// Inverse of DateTimeToLong, marking the ticks as UTC for display.
  /// </summary>
  private DateTime LongToDateTime(long ticks)
  {
    return new DateTime(ticks, DateTimeKind.Utc);
  }


  /// <summary>
  /// A page with no save file returns quietly; only a save whose thumbnail is missing produces a
  /// warning.
  /// </summary>
  private void LoadArtWorkSaveHistory(ColoringPage p)
  {
    string pageSavePath = ColoringSerialization.FindColoringSaveFile(p.Id);
    string thumbSavePath = ColoringSerialization.FindColoringThumbnail(p.Id);

    if (string.IsNullOrEmpty(pageSavePath) || !File.Exists(pageSavePath))
      return;

    AddToArtWorkSaveHistory(p, pageSavePath, thumbSavePath);
  }


  /// <summary>
  /// A failed lookup leaves the page's existing save state as it was.
  /// </summary>
  private void AddToArtWorkSaveHistory(ColoringPage page, string artPath, string thumbPath)
  {
    ArtWorkSaveInfo info = CreateArtWorkSaveFile(page.Id, artPath, thumbPath, ArtType.ColoringArt);
    if (info == null)
    {
      Debug.LogWarning("Unable to Add Artwork history.");
      return;
    }

    page.AddArtWorkSave(info.Thumb, info.LastUpdated);
  }

  /// <summary>
  /// Writes nothing to disk. Both files must exist; the thumbnail is loaded into a sprite, and
  /// LastUpdated comes from the art file's write time, not the thumbnail's. Either file missing
  /// logs a warning and returns null.
  /// </summary>
  private ArtWorkSaveInfo CreateArtWorkSaveFile(string pageId, string artPath, string thumbPath, ArtType type)
  {
    if (string.IsNullOrEmpty(artPath) || !File.Exists(artPath))
    {
      Debug.LogWarning("Unable to create ArtWorkSaveFile. Art file: '" + artPath + "' does not exist.");
      return null;
    }

    if (string.IsNullOrEmpty(thumbPath) || !File.Exists(thumbPath))
    {
      Debug.LogWarning("Unable to create ArtWorkSaveFile. Thumbnail: '" + thumbPath + "' does not exist.");
      return null;
    }

    Sprite thumbnail = CreateSpriteFromFile(thumbPath);

    FileInfo fileInfo = new FileInfo(artPath);
    fileInfo.Refresh();
    //Using UTC, so add 'ToUniversalTime' here
    long lastUpdate = DateTimeToLong(fileInfo.LastWriteTimeUtc);

    ArtWorkSaveInfo saveInfo = new ArtWorkSaveInfo(pageId, lastUpdate, thumbnail, type);

    return saveInfo;
  }


  /// <summary>
  /// Deletes through ColoringSerialization by page id for both coloring and free-draw art.
  /// </summary>
  private void RemoveArtWorkSaveFile(string pageId, ArtType type)
  {
    ColoringSerialization.DeleteColoringFiles(pageId);
  }

  /// <summary>
  /// Builds a page from the given paths and the current UTC ticks, then puts its id at the front of
  /// every CreateAPage book. The page is stored in Pages only inside that loop, so with no such
  /// book nothing is recorded. If the id is already present, the stored page is kept but the id is
  /// still inserted again at each book's front.
  /// </summary>
  public void SaveUserColoringPage(string pageId, string name, string artPath, string thumbPath)
  {
    long currentTime = DateTimeToLong(DateTime.UtcNow);

    ColoringPageData Data = new ColoringPageData(pageId, name, thumbPath, artPath, currentTime);
    ColoringPage CustomPage = new ColoringPage(Data);
    CustomPage.UserGenerated = true;
    CustomPage.Vector = false;

    // Add User Saved Pages to 'Create-A-Page' tagged Books.
    string customPageTag = "CreateAPage";
    if (Tags.ContainsKey(customPageTag) == true)
    {
      for (int i = 0; i < Tags[customPageTag].Count; ++i)
      {
        string bookId = Tags[customPageTag][i];
        if (!Pages.ContainsKey(CustomPage.Id))
          Pages.Add(CustomPage.Id, CustomPage);
        Books[bookId].Pages.Insert(0, CustomPage.Id);
      }
    }
  }

  /// <summary>
  /// Free-draw ids replace their FreeDrawPages entry. Any other id must already be in Pages, and
  /// that page's save thumbnail and date are overwritten. Both paths read the given files and need
  /// them on disk.
  /// </summary>
  public void AddToArtWorkSaveHistory(string pageId, string artPath, string thumbPath)
  {
    bool isFreeDraw = ColoringSerialization.IsFreeDrawId(pageId);

    if (isFreeDraw)
    {
      ArtWorkSaveInfo saveInfo = CreateArtWorkSaveFile(pageId, artPath, thumbPath, ArtType.FreeDrawArt);
      if (saveInfo == null)
      {
        Debug.LogWarning("Unable to Add Artwork history. Couldn't create FreeDraw saveInfo for Page ID " + pageId + ".");
        return;
      }

      ReplaceFreeDrawPage(saveInfo);
    }
    else
    {
      if (!Pages.ContainsKey(pageId))
      {
        Debug.LogWarning("Unable to Add Artwork history. Page ID " + pageId + " does not exist.");
        return;
      }

      ColoringPage page = Pages[pageId];
      AddToArtWorkSaveHistory(page, artPath, thumbPath);
    }
  }

  ///<summary>Remove art history from specified page. If removeFromDisk is true, 
  ///this function will also delete history files from disk.</summary>
  public void RemoveFromArtWorkSaveHistory(string pageId, bool removeFromDisk = false)
  {
    bool isFreeDraw = ColoringSerialization.IsFreeDrawId(pageId);

    if (isFreeDraw)
    {
      DeleteFreeDrawPage(pageId, removeFromDisk);
    }
    else
    {
      // Unknown non-free-draw ids are ignored without a warning.
      if (!Pages.ContainsKey(pageId))
        return;

      ColoringPage page = Pages[pageId];

      if (removeFromDisk)
      {
        RemoveArtWorkSaveFile(pageId, ArtType.ColoringArt);
      }
      page.ClearArtWorkSave();
    }
  }

  /// <summary>
  /// Returns the live list, so a caller's changes alter the organizer's features.
  /// </summary>
  public List<string> GetCurrentFeatures()
  {
    return FeaturedPages;
  }

  /// <summary>
  /// Builds a fresh array on each call, one BaseData per id in BookOrder.
  /// </summary>
  public BaseData[] GetBookIdsInOrder()
  {
    BaseData[] order = new BaseData[BookOrder.Count];
    for (int i = 0; i < BookOrder.Count; ++i)
    {
      order[i] = new BaseData(BookOrder[i]);
    }
    return order;
  }

  /// <summary>
  /// Returns null for an unknown id instead of throwing.
  /// </summary>
  public ColoringPage GetPage(string id)
  {
    if (!Pages.ContainsKey(id))
    {
      return null;
    }

    return Pages[id];
  }

  /// <summary>
  /// Returns null for an unknown id instead of throwing.
  /// </summary>
  public ColoringBook GetBook(string id)
  {
    if (!Books.ContainsKey(id))
    {
      return null;
    }

    return Books[id];
  }

  /// <summary>
  /// Linear scan over all books. A page in several books reports the first one Books enumerates,
  /// and a page in none gives an empty string.
  /// </summary>
  public string GetBookId(string pageId)
  {
    foreach (ColoringBook book in Books.Values)
    {
      for (int i = 0; i < book.Pages.Count; ++i)
      {
        if (book.Pages[i] == pageId)
          return book.Id;
      }
    }

    return string.Empty;
  }

  /// <summary>
  /// Returns a new array, so callers cannot change the list, though the entries themselves are
  /// shared.
  /// </summary>
  public ArtWorkSaveInfo[] GetFreeDrawPages()
  {
    return FreeDrawPages.ToArray();
  }

  /// <summary>
  /// Indexes Pages directly for every id in the book lists, NewReleases and RecentPages, so each
  /// such id must be in Pages or a KeyNotFoundException is thrown. Save and update times print as
  /// raw ticks.
  /// </summary>
  public override string ToString()
  {
    StringBuilder sb = new StringBuilder();
    sb.AppendLine("----- ARTWORK ORGANIZER -----");

    sb.AppendLine("Book Content:");
    foreach (ColoringBook book in Books.Values)
    {
      sb.AppendLine("    " + book.Name + " - Released on: " + book.Release);

      for (int i = 0; i < book.Pages.Count; ++i)
      {
        sb.AppendLine("        Page: " + Pages[book.Pages[i]].Name + " Released On: " + Pages[book.Pages[i]].Release);

        if (Pages[book.Pages[i]].HasSave)
          sb.AppendLine("            Save Updated: " + Pages[book.Pages[i]].SaveDate);
      }
    }

    sb.AppendLine(string.Empty);
    sb.AppendLine("Newest Page Releases:");
    for (int i = 0; i < NewReleases.Count; ++i)
    {
      sb.AppendLine("    Page: " + Pages[NewReleases[i]].Name + " - Released On: " + Pages[NewReleases[i]].Release);
    }

    sb.AppendLine(string.Empty);
    sb.AppendLine("Most Recently Updated Pages:");
    for (int i = 0; i < RecentPages.Count; ++i)
    {
      sb.AppendLine("    Page: " + Pages[RecentPages[i]].Name + " - Updated On: " + Pages[RecentPages[i]].LastUpdate);
    }

    return sb.ToString();
  }

  #endregion
}
