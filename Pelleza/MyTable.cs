/*
 * Draws a grid of text cells with a SpriteBatch, scaling positions and glyphs from a 1280x720
 * layout to the current viewport. SetSize must run first because it allocates the column widths
 * and cell array that SetColWidth and SetCell write into. Font and the colours are set through
 * properties before Draw. Draw lays the cells out row by row, drawing each through DrawCell. It
 * also records the table's drawn size and bottom edge so callers can place other content beneath
 * it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Pelleza
{
    /// <summary>
    /// Holds at most one table; calling SetSize again discards earlier widths and cell text.
    /// </summary>
    public class MyTable
    {
        //Table Data
        private String[] cellData;
        private Color titleColor;
        private Color baseColor;
        private Color shadowColor;

        private float width;
        private float height;
        private float aspectX;
        private float aspectY;
        private GraphicsDevice graphicsDevice;
        private SpriteBatch spriteBatch;

        private float[] colWidths;

        private int rows;
        private int cols;
        private SpriteFont font;
        private Vector2 position;
        /// <summary>
        /// Recomputed on every Draw: the width comes from row 0's columns and the height from all
        /// rows, both in screen pixels.
        /// </summary>
        private Vector2 size = new Vector2(0, 0);

        private float alpha;
        private Texture2D texture;

        /// <summary>
        /// Screen y just below the last drawn row, valid only after Draw.
        /// </summary>
        private float bottom;

        //Accessors

        public Vector2 Size
        {
            get
            {
                return size;
            }
        }

        public float Bottom
        {
            get
            {
                return bottom;
            }
        }

        public float Width
        {
            set
            {
                width = value;
            }
        }

        public float Height
        {
            set
            {
                height = value;
            }
        }

        public Vector2 Position
        {
            set
            {
                position = value;
            }
        }

        public SpriteFont Font
        {
            set
            {
                font = value;
            }
        }

        public Texture2D Background
        {
            set
            {
                texture = value;
            }
        }

        public Color TitleColor
        {
            set
            {
                titleColor = value;
            }
        }

        public Color BaseColor
        {
            set
            {
                baseColor = value;
            }
        }

        public Color ShadowColor
        {
            set
            {
                shadowColor = value;
            }
        }

        public float Alpha
        {
            set
            {
                alpha = value;
            }
        }

        public MyTable(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
        {
            this.spriteBatch = spriteBatch;
            this.graphicsDevice = graphicsDevice;
        }

        //Call this before setting col info or cell data
        //One table per Mytable object
        public void SetSize(int rows, int cols)
        {
            this.rows = rows;
            this.cols = cols;
            this.colWidths = new float[cols];
            // Cells are stored row-major, so 3 rows by 4 columns gives 12 slots.
            this.cellData = new String[cols * rows];
        }

        public void SetColWidth(int col, float width)
        {
            this.colWidths[col] = width;
        }

        public void SetCell(int x, int y, String data)
        {
            // x is the column and y the row; with 3 columns, SetCell(2, 1, s) writes slot 1*3+2 =
            // 5.
            this.cellData[y * cols + x] = data;
        }

        /// <summary>
        /// Needs Font set, and must run between spriteBatch.Begin and End because it issues
        /// DrawString calls.
        /// </summary>
        public void Draw()
        {
            float screenWidth = this.graphicsDevice.Viewport.Width;
            float screenHeight = this.graphicsDevice.Viewport.Height;

            // Aspect factors map layout units to pixels; a 1920x1080 viewport gives 1.5 for both,
            // so position (100, 50) draws at (150, 75).
            aspectX = screenWidth / 1280;
            aspectY = screenHeight / 720;

            float row_x = position.X * aspectX;
            float row_y = position.Y * aspectY;            

            // The extra pixel adds a gap between rows; a LineSpacing of 20 gives 21, or 31.5
            // pixels per row at aspect 1.5.
            float lineHeight = font.LineSpacing + 1;

            Color cellColor = baseColor;

            //Draw cells        
            size.Y = 0;
            size.X = 0;    
            
            for (int r = 0; r < rows; r++)
            {
                if (r == 0)
                {
                    cellColor = titleColor;

                }
                else
                {
                    cellColor = baseColor;
                }

                for (int c = 0; c < cols; c++)
                {
                    DrawCell(row_x, row_y, cellData[r * cols + c], cellColor);
                    row_x += colWidths[c] * aspectX;

                    // Add width
                    if (r == 0)
                    {
                        size.X += colWidths[c] * aspectX;
                    }
                }

                row_y += lineHeight * aspectY;
                // Resets x to the left edge so each row starts in the same column.
                row_x = position.X * aspectX;

                //Add height
                size.Y += lineHeight * aspectY;
            }

            bottom = row_y;

        }
        
        private void DrawCell(float fx, float fy, String s, Color color)
        {
            // Scaling the glyphs by the same aspect factors keeps the text in proportion with the
            // scaled cell positions.
            Vector2 scale = new Vector2(aspectX, aspectY);
            Vector2 cell_pos = new Vector2(fx, fy);
            Vector2 origin = new Vector2(0f,0f);
            float rotation = 0f;

            spriteBatch.DrawString(font, s, cell_pos, color, rotation, origin, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Uses the aspect factors from the most recent Draw, and fades the texture by alpha, so
        /// 0.5 gives byte 127.
        /// </summary>
        private void DrawBG()
        {
            float scaledWidth = width * aspectX;
            float scaledHeight = height * aspectX;
            float row_x = position.X * aspectX;
            float row_y = position.Y * aspectY;
       
            Rectangle rec = new Rectangle((int) row_x, (int) row_y, (int) scaledWidth, (int) scaledHeight);
            spriteBatch.Draw(texture, rec, new Color(255, 255, 255, (byte)(alpha * 255)));
        }
    }

}
