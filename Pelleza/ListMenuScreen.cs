/*
 * Popup menu that lists strings. Each item keeps its position, and choosing one stores that index
 * in SelectedItemIndex, raises ItemSelected and closes the screen. The factory methods fill it
 * from the track or profile database and add a Back entry that cancels instead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    class ListMenuScreen : MenuScreen
    {
        private class IndexedMenuEntry : MenuEntry
        {
            public IndexedMenuEntry(string text, int index)
                : base(text)
            {
                Index = index;
            }

            public int Index;
        }

        int _selectedItemIndex = 0;
        public int SelectedItemIndex
        {
            get { return _selectedItemIndex; }
        }


        public string GetItemAt(int index)
        {
            return MenuEntries[index].Text;
        }        


        public ListMenuScreen(string text)
            : base(text)
        {       
            IsPopup = true;
            Centered = true;
        }


        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;

            // Loaded through the game's shared content manager, not one owned by this screen.
            _backgroundTexture = content.Load<Texture2D>("result_background");
        }


        public void AddItem(string text)
        {
            // The index is the entry count before adding, so it matches the item's position as
            // long as items come before AddDefaultItems.
            MenuEntry buttonItem = new IndexedMenuEntry(text, MenuEntries.Count);
            buttonItem.Selected += OnSelected;            
            MenuEntries.Add(buttonItem);
        }


        public void AddDefaultItems()
        {
            // A plain entry wired to OnCancel, so Back never reaches OnSelected or changes
            // SelectedItemIndex.
            MenuEntry buttonItem = new MenuEntry("Back");
            buttonItem.Selected += OnCancel;
            MenuEntries.Add(buttonItem);
        }


        public void OnSelected(object obj, EventArgs args)
        {
            // The sender is cast to the indexed entry type; ItemSelected handlers can read
            // SelectedItemIndex, already updated, before ExitScreen runs.
            IndexedMenuEntry buttonItem = (IndexedMenuEntry)obj;
            _selectedItemIndex = buttonItem.Index;

            if (ItemSelected != null)
            {
                ItemSelected(this, EventArgs.Empty);
            }

            ExitScreen();
        }

        public EventHandler<EventArgs> ItemSelected;
        Texture2D _backgroundTexture;

        public override void Draw(GameTime gameTime)
        {
            // Dims what lies behind to two thirds of TransitionAlpha (255 becomes 170) before the
            // background texture and entries are drawn.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            if (_backgroundTexture != null)
            {
                DrawBackground(_backgroundTexture);
            }

            base.Draw(gameTime);
        }


        public static ListMenuScreen CreateTrackList()
        {
            ListMenuScreen screen = new ListMenuScreen("Select Track");
            // Items follow TrackDB order, so SelectedItemIndex indexes TrackDB.Instance.Tracks
            // directly.
            for (int n = 0; n < TrackDB.Instance.Tracks.Count; n++)
            {
                screen.AddItem(TrackDB.Instance.Tracks[n].Name);
            }
            screen.AddDefaultItems();

            return screen;
        }

        public static ListMenuScreen CreateProfileList()
        {
            ListMenuScreen screen = new ListMenuScreen("Select Profile");
            for (int n = 0; n < PlayerProfileDB.Instance.Profiles.Count; n++)
            {
                screen.AddItem(PlayerProfileDB.Instance.Profiles[n].Name);
            }
            screen.AddDefaultItems();

            return screen;
        }
    }
}
