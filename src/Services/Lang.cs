/*
 * Supplies every user-interface string in English or Persian from one shared instance and tells
 * data bindings to refresh when the language changes. Each text property calls Get on every read,
 * so its result always follows the current language. Setting CurrentLanguage raises change
 * notifications for the language, IsPersian and FlowDirection, then an empty-name notification so
 * bound views re-read every text property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AtlasGenerator.Services
{
    public class Lang : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled on the first read of Instance and reused on every later read.
        /// </summary>
        private static Lang? _instance;
        /// <summary>
        /// Holds the enum's default value until CurrentLanguage is first set.
        /// </summary>
        private Language _currentLanguage;

        /// <summary>
        /// The ??= creates the instance only while the field is still null.
        /// </summary>
        public static Lang Instance => _instance ??= new Lang();

        public Language CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                // Skipping an equal value means choosing the already active language fires no
                // notifications and no full refresh.
                if (_currentLanguage != value)
                {
                    _currentLanguage = value;
                    // With no argument, CallerMemberName fills in "CurrentLanguage" as the
                    // property name.
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsPersian));
                    OnPropertyChanged(nameof(FlowDirection));
                    // Under the INotifyPropertyChanged convention an empty name means all
                    // properties changed. The text properties have no setters and raise nothing
                    // themselves, so without this line bindings to them would keep showing the old
                    // language.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
                }
            }
        }

        /// <summary>
        /// Only Persian counts here; any other enum value is treated as English throughout.
        /// </summary>
        public bool IsPersian => _currentLanguage == Language.Persian;

        /// <summary>
        /// Returned as plain text, for example Persian gives "RightToLeft" and any other language
        /// gives "LeftToRight".
        /// </summary>
        public string FlowDirection => IsPersian ? "RightToLeft" : "LeftToRight";

        public string AppTitle => Get("Atlas Generator", "تولیدکننده اطلس");
        public string File => Get("File", "فایل");
        public string New => Get("New", "جدید");
        public string Open => Get("Open", "باز کردن");
        public string Save => Get("Save", "ذخیره");
        public string AddSprites => Get("Add Sprites", "افزودن اسپرایت");
        public string AddFolder => Get("Add Folder", "افزودن پوشه");
        public string Generate => Get("Generate", "ساختن اطلس");
        public string SpriteList => Get("Sprite List", "لیست اسپرایت\u200Cها");
        public string AtlasPreview => Get("Atlas Preview", "پیش\u200Cنمایش اطلس");
        public string Properties => Get("Properties", "ویژگی\u200Cها");
        public string BorderWidth => Get("Border Width", "عرض حاشیه");
        public string AtlasSize => Get("Atlas Size", "اندازه اطلس");
        public string SpriteCount => Get("Sprite Count", "تعداد اسپرایت");
        public string Utilization => Get("Utilization", "استفاده");
        public string Name => Get("Name", "نام");
        public string Frames => Get("Frames", "فریم\u200Cها");
        public string Size => Get("Size", "اندازه");
        public string Remove => Get("Remove", "حذف");
        public string RemoveAll => Get("Remove All", "حذف همه");
        public string Export => Get("Export", "صادر کردن");
        public string NoSprites => Get("No sprites added yet", "هنوز اسپرایتی اضافه نشده");
        public string Zoom => Get("Zoom", "بزرگ\u200Cنمایی");
        public string FitToWindow => Get("Fit", "متناسب");
        /// <summary>
        /// The Persian text uses Persian digits and percent sign rather than the ASCII characters.
        /// </summary>
        public string ResetZoom => Get("100%", "۱۰۰٪");
        public string LanguageLabel => Get("Language", "زبان");
        public string DragDropHint => Get("Drag & drop PNG files here", "فایل\u200Cهای PNG را اینجا رها کنید");
        public string PngFilter => Get("PNG Files", "فایل\u200Cهای PNG");
        public string SbTexFilter => Get("Strawberry Texture Files", "فایل\u200Cهای بافت توت فرنگی");
        public string SprListFilter => Get("Sprite List Files", "فایل\u200Cهای لیست اسپرایت");
        public string ExportSuccess => Get("Atlas exported successfully!", "اطلس با موفقیت صادر شد!");
        public string ExportError => Get("Export failed", "صادر کردن شکست خورد");
        public string ConfirmNew => Get("Create new atlas? Current work will be lost.", "اطلس جدید ایجاد شود؟ کار فعلی از بین می\u200Cرود.");
        public string Confirm => Get("Confirm", "تأیید");
        public string Yes => Get("Yes", "بله");
        public string No => Get("No", "خیر");
        public string SpriteName => Get("Sprite Name", "نام اسپرایت");
        public string Position => Get("Position", "موقعیت");
        /// <summary>
        /// Both texts keep the {0} placeholder, so the frame value must be formatted in after
        /// lookup.
        /// </summary>
        public string FrameInfo => Get("Frame {0}", "فریم {0}");
        public string SelectedSprite => Get("Selected Sprite", "اسپرایت انتخاب\u200Cشده");
        public string About => Get("About", "درباره");
        public string Version => Get("Version 2.0 - AvaloniaUI", "نسخه ۲.۰ - AvaloniaUI");
        public string Close => Get("Close", "بستن");
        public string Tips => Get("Tips", "راهنما");
        public string TipsText => Get(
            "Add PNG sprites or a folder of them, then press Generate to pack them into one atlas. Drag the preview to pan, use the wheel to zoom, and double-click a sprite to find it in the atlas.",
            "اسپرایت‌های PNG یا پوشه‌ای از آن‌ها را اضافه کنید و سپس ساختن اطلس را بزنید تا همه در یک اطلس چیده شوند. برای جابه‌جایی پیش‌نمایش آن را بکشید، با چرخ ماوس بزرگ‌نمایی کنید و با دوبار کلیک روی یک اسپرایت جای آن را در اطلس ببینید.");

        /// <summary>
        /// Returns fa only when the language is Persian and en otherwise. Nothing is cached, so
        /// each property read reflects the language at that moment.
        /// </summary>
        private string Get(string en, string fa) => _currentLanguage == Language.Persian ? fa : en;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The name defaults to the calling member, so a property setter can call this without
        /// passing its own name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
