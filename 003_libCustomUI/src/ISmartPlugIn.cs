/*
 * Declares the contract a plug-in meets: name, description, ranking and version, the minimum
 * library version it needs, its rights needs, and the menu items and tree nodes it shows.
 * Lifecycle calls initialize it with a card and version information, refresh its data, react to a
 * selected tree node, update its language and deactivate it. Two events carry user-control changes
 * and global card-control notices, with throw methods declared beside them for raising them.
 */
using System;
using libSmartCard;
using System.Windows.Forms;
using System.ComponentModel;

namespace libCustomUI
{
    public interface ISmartPlugIn
    {
        string Name { get; }

        string Text { get; }

        string Description { get; }

        int Ranking { get; }

        int MajorVersion { get; }

        int MinorVersion { get; }

        string VersionString { get; }

        Languages Language { get; set; }

        bool Initialized { get; }

        bool NeedsElevatedRights { get; }

        bool RunsElevated { get; }

        bool UseAccessControl { get; }

        int MinLibMajorVersion { get; }

        int MinLibMinorVersion { get; }

        string Documentation { get; }

        ToolStripItem[] Items { get; }

        TreeNode DisabledNode { get; }

        TreeNode TopNode { get; }

        void DeActivate();

        bool Initialize(SmartCard s, VersionInformation v);

        void updateLanguage();

        bool NodeSelected(TreeNode t);

        void RefreshData();

        void throwUserControlChanged(object sender, UserControlChangedArgs uca);

        void throwGlobalCardControl(object sender, GlobalCardControlArgs gca);

        void GlobalCardControlEvent(GlobalCardControlArgs args);

        event EventHandler<UserControlChangedArgs> UserControlChanged;

        event EventHandler<GlobalCardControlArgs> GlobalCardControl;

    }
}
