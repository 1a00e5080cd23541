// Plain stand-in for MahApps.Metro.IconPacks' PackIconMaterialKind (the package is not served for net48).
// Only the kinds the screens name in code and XAML; names given as strings (menus, NormalIcon) are parsed
// against these and fall back to text where they are not here.
namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        None = 0,
        Account,
        Alert,
        Bandage,
        BankTransfer,
        BarcodeScan,
        BookOpenVariant,
        BookmarksOutline,
        Cellphone,
        ClipboardText,
        Comment,
        CommentBookmark,
        Create,
        Database,
        DatabaseSync,
        DeveloperBoard,
        EyeOutline,
        Group,
        Human,
        LanConnect,
        LanPending,
        LockAlert,
        LockOpenVariant,
        MapMarkerRadiusOutline,
        Memory,
        Menu,
        MenuOpen,
        Play,
        Robot,
        ServerArrowRightOutline,
        ServerNetwork,
        Sitemap,
        Table,
        TableOfContents,
        ViewDashboard,
        Web,
        Webhook,
    }
}
