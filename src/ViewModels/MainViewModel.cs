using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AtlasGenerator.Services;

namespace AtlasGenerator.ViewModels;

/// <summary>
/// The main window's state: the sprite list, the generated atlas with its figures, the preview's
/// zoom and the export.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    public const double MinZoom = 0.05;
    public const double MaxZoom = 4.0;
    /// <summary>
    /// One zoom step, the same as one wheel step.
    /// </summary>
    public const double ZoomStep = 1.15;

    [ObservableProperty] private SpriteItem? _selectedSprite;
    [ObservableProperty] private string _atlasDimensions = "0 × 0";
    [ObservableProperty] private string _efficiency = "0.0%";
    [ObservableProperty] private int _padding = 2;
    [ObservableProperty] private string _outputFilename = "";
    [ObservableProperty] private string _currentProject = "atlas";

    /// <summary>
    /// The generated atlas; null until a Generate and after Remove All.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviewCanvasWidth), nameof(PreviewCanvasHeight))]
    private Bitmap? _previewImage;

    /// <summary>
    /// The preview's zoom: 1.0 shows the atlas at 100%.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviewCanvasWidth), nameof(PreviewCanvasHeight))]
    private double _scale = 1.0;

    public MainViewModel()
    {
        Sprites.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(HasSprites));
            OnPropertyChanged(nameof(SpriteCount));
        };
        OnCurrentProjectChanged(CurrentProject);
    }

    public Lang Loc => Lang.Instance;
    public ObservableCollection<SpriteItem> Sprites { get; } = new();
    public bool HasSprites => Sprites.Count > 0;
    public int SpriteCount => Sprites.Count;
    public double PreviewCanvasWidth => (PreviewImage?.PixelSize.Width ?? 0) * Scale;
    public double PreviewCanvasHeight => (PreviewImage?.PixelSize.Height ?? 0) * Scale;

    /// <summary>
    /// The window's file dialogs.
    /// </summary>
    public IStorageProvider? Storage { get; set; }

    /// <summary>
    /// The preview's visible area, which the window keeps up to date; Fit sizes the atlas to it.
    /// </summary>
    public Size PreviewViewport { get; set; }

    private FilePickerFileType PngFiles => new(Loc.PngFilter) { Patterns = new[] { "*.png" } };

    partial void OnCurrentProjectChanged(string value) => OutputFilename = $"{value}.png\n{value}.xml";

    [RelayCommand]
    private async Task AddImages()
    {
        if (Storage is null) return;
        var files = await Storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = true,
            FileTypeFilter = new[] { PngFiles }
        });
        AddFiles(files.Select(file => file.TryGetLocalPath()).OfType<string>());
    }

    [RelayCommand]
    private async Task AddFolder()
    {
        if (Storage is null) return;
        var folders = await Storage.OpenFolderPickerAsync(new FolderPickerOpenOptions());
        if (folders.Count > 0 && folders[0].TryGetLocalPath() is { } folder)
            AddFolderFiles(folder);
    }

    /// <summary>
    /// Adds each file that reads as an image; a file that doesn't is skipped.
    /// </summary>
    public void AddFiles(IEnumerable<string> paths)
    {
        foreach (var path in paths)
        {
            try
            {
                Sprites.Add(new SpriteItem(path));
            }
            catch (Exception)
            {
                // Not an image: the other files are still added.
            }
        }
    }

    /// <summary>
    /// Adds every PNG directly in the folder, in name order, and names the project after it.
    /// </summary>
    public void AddFolderFiles(string folder)
    {
        AddFiles(Directory.GetFiles(folder, "*.png").Order(StringComparer.OrdinalIgnoreCase));
        CurrentProject = Path.GetFileName(Path.TrimEndingDirectorySeparator(folder));
    }

    [RelayCommand]
    private void RemoveSelected()
    {
        if (SelectedSprite is not null)
            Sprites.Remove(SelectedSprite);
    }

    [RelayCommand]
    private void ClearAll()
    {
        Sprites.Clear();
        PreviewImage = null;
        AtlasDimensions = "0 × 0";
        Efficiency = "0.0%";
    }

    /// <summary>
    /// Packs every sprite into one atlas, draws it as the preview and keeps each sprite's place.
    /// </summary>
    [RelayCommand]
    private void Generate()
    {
        if (Sprites.Count == 0) return;
        var (places, size) = AtlasPacker.Pack(Sprites.Select(sprite => sprite.Size).ToList(), Padding);
        var atlas = new RenderTargetBitmap(size);
        using (var context = atlas.CreateDrawingContext())
        {
            for (int i = 0; i < Sprites.Count; i++)
            {
                Sprites[i].Place = places[i];
                context.DrawImage(Sprites[i].Thumbnail, places[i].ToRect(1));
            }
        }
        PreviewImage = atlas;
        AtlasDimensions = $"{size.Width} × {size.Height}";
        double used = Sprites.Sum(sprite => (double)sprite.Size.Width * sprite.Size.Height);
        Efficiency = (100 * used / ((double)size.Width * size.Height)).ToString("0.0", CultureInfo.InvariantCulture) + "%";
    }

    [RelayCommand]
    private async Task Export()
    {
        if (Sprites.Count == 0 || Storage is null) return;
        Generate();
        var file = await Storage.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = CurrentProject,
            DefaultExtension = "png",
            FileTypeChoices = new[] { PngFiles }
        });
        if (file?.TryGetLocalPath() is { } path)
            ExportTo(path);
    }

    /// <summary>
    /// Writes the generated atlas to pngPath and its XML description beside it under the same name.
    /// </summary>
    public void ExportTo(string pngPath)
    {
        var atlas = PreviewImage!;
        var xmlPath = Path.ChangeExtension(pngPath, ".xml");
        CurrentProject = Path.GetFileNameWithoutExtension(pngPath);
        try
        {
            atlas.Save(pngPath);
            new XElement("TextureAtlas",
                new XAttribute("imagePath", Path.GetFileName(pngPath)),
                new XAttribute("width", atlas.PixelSize.Width),
                new XAttribute("height", atlas.PixelSize.Height),
                Sprites.Select(sprite => new XElement("SubTexture",
                    new XAttribute("name", Path.GetFileNameWithoutExtension(sprite.FileName)),
                    new XAttribute("x", sprite.Place!.Value.X),
                    new XAttribute("y", sprite.Place.Value.Y),
                    new XAttribute("width", sprite.Place.Value.Width),
                    new XAttribute("height", sprite.Place.Value.Height)))).Save(xmlPath);
            OutputFilename = $"{Loc.ExportSuccess}\n{pngPath}\n{xmlPath}";
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            OutputFilename = $"{Loc.ExportError}: {e.Message}";
        }
    }

    [RelayCommand]
    private void IncreaseZoom() => Scale = Math.Clamp(Scale * ZoomStep, MinZoom, MaxZoom);

    [RelayCommand]
    private void DecreaseZoom() => Scale = Math.Clamp(Scale / ZoomStep, MinZoom, MaxZoom);

    [RelayCommand]
    private void ResetZoom() => Scale = 1.0;

    /// <summary>
    /// Sets the largest zoom at which the whole atlas fits the preview's visible area.
    /// </summary>
    [RelayCommand]
    private void FitToScreen()
    {
        if (PreviewImage is null) return;
        Scale = Math.Clamp(Math.Min(PreviewViewport.Width / PreviewImage.PixelSize.Width,
            PreviewViewport.Height / PreviewImage.PixelSize.Height), MinZoom, MaxZoom);
    }

    [RelayCommand]
    private void SetEnglish() => Loc.CurrentLanguage = Language.English;

    [RelayCommand]
    private void SetPersian() => Loc.CurrentLanguage = Language.Persian;
}
