/*
 * Packs a level code into a PNG snapshot of the level and reads it back. CreateImage shortens runs
 * of "*" to digits, then draws a 4-pixel length header and one grey square per ASCII byte in a
 * framed strip along the bottom of a copy of the rendered frame. Load decodes those squares, turns
 * the digits in the tile rows back into stars, and returns "" on any failure.
 */
using UnityEngine;
using System.Text;

public class EditorGridImageProcessor
{
    public static Texture2D CreateImage(RenderTexture levelRenderTexture, string levelCode)
    {

        // Longest runs are replaced first, so "*****" becomes "5" rather than "2" "2" "1". Ten
        // stars become "0", and a run of twelve becomes "0" followed by "2".
        levelCode = levelCode.Replace("**********", "0");
        levelCode = levelCode.Replace("*********", "9");
        levelCode = levelCode.Replace("********", "8");
        levelCode = levelCode.Replace("*******", "7");
        levelCode = levelCode.Replace("******", "6");
        levelCode = levelCode.Replace("*****", "5");
        levelCode = levelCode.Replace("****", "4");
        levelCode = levelCode.Replace("***", "3");
        levelCode = levelCode.Replace("**", "2");
        levelCode = levelCode.Replace("*", "1");

        Debug.Log(levelCode);

        //Store level code in texture
        byte[] bytes = Encoding.ASCII.GetBytes(levelCode);

        // Four extra pixels come before the text to hold its length.
        Color32[] colorArray = new Color32[bytes.Length + 4];

        // Big-endian order: a length of 300 gives 0, 0, 1, 44.
        var arrayLenght = IntToBytes(bytes.Length);

        Debug.Log("SAVING: "+bytes.Length);
        Debug.Log("SAVING2: " + arrayLenght[0]+"/"+ arrayLenght[1]+"/"+ arrayLenght[2]+"/"+ arrayLenght[3]);

        colorArray[0] = ByteToColor(arrayLenght[0]);
        colorArray[1] = ByteToColor(arrayLenght[1]);
        colorArray[2] = ByteToColor(arrayLenght[2]);
        colorArray[3] = ByteToColor(arrayLenght[3]);

        int c = 0;
        for (int i = 4; i < bytes.Length + 4; i++)
        {
           
            // Each byte is stored as a grey pixel with r, g and b all equal to it, and ColorToByte
            // reads the red channel back.
            Color32 col = new Color32(bytes[c], bytes[c], bytes[c], 255);
            colorArray[i] = col;
            c++;
        }

        //Create texture level background
        Texture2D tex = new Texture2D(levelRenderTexture.width, levelRenderTexture.height);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;

        //Copy last written frame to texture
        RenderTexture.active = levelRenderTexture;
        // Copies the render texture's current content, so the saved image shows the level behind
        // the code strip.
        tex.ReadPixels(new Rect(0, 0, levelRenderTexture.width, levelRenderTexture.height), 0, 0);

        //Draw code frame
        var squaresInRow = (Mathf.FloorToInt((colorArray.Length / 64))+1)*3;
        // The white frame spans x 5 to 198. The black area inside it spans x 6 to 197, which is
        // exactly the 64 × 3 = 192 pixels that paintSquare fills from x = 6.
        for (int x=5; x<199; x++) //WIDTH STRIPES
        {
            for (int y = 5; y < 6 + squaresInRow+1; y++)
            {
                tex.SetPixel(x, y, Color.white);
            }
        }
        
        for (int x = 5+1; x<198; x++)
        {
            for (int y = 6; y < 6 + squaresInRow; y++)
            {
                tex.SetPixel(x, y, Color.black);
            }
        }

        //Draw code squares
        for (int i=0; i<colorArray.Length; i++)
        {
            paintSquare(tex, i, colorArray[i]);
        }

        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Draws value i as a 3 by 3 square, 64 to a row, starting at (6, 6). For example, i = 70 lands
    /// at x = 6·3+6 = 24 and y = 1·3+6 = 9.
    /// </summary>
    static void paintSquare(Texture2D levelTexture, int i, Color col)
    {
        int pixelSize = 3;
        int squaresInRow = 64;

        int xPos = (i % squaresInRow) * pixelSize + 6;
        int yPos = (i / squaresInRow) * pixelSize + 6;

        for (int x = xPos; x < xPos + pixelSize; x++)
        {
            for (int y = yPos; y < yPos + pixelSize; y++)
            {
                levelTexture.SetPixel(x, y, col);
            }
        }
    }

    /// <summary>
    /// Reads the centre pixel of square index (offset +1), the same layout paintSquare draws.
    /// </summary>
    static Color getImageColor(Texture2D levelTexture, int index)
    {
        int pixelSize = 3;
        int squaresInRow = 64;

        int xPos = (6 + (index % squaresInRow) * pixelSize)+1;
        int yPos = (6 + (index / squaresInRow) * pixelSize)+1;

        return levelTexture.GetPixel(xPos, yPos);
    }

    public static string Load(byte[] fileContent, Vector2Int size)
    {
        try
        {
            Texture2D tex = new Texture2D(size.x, size.y);
            // LoadImage replaces the texture's size with that of the PNG.
            ImageConversion.LoadImage(tex, fileContent);

            byte[] arrayLengthFromTex = new byte[] {ColorToByte(getImageColor(tex, 0)), ColorToByte(getImageColor(tex, 1)), ColorToByte(getImageColor(tex, 2)), ColorToByte(getImageColor(tex, 3)) };

            var arrayLength = BytesToInt(arrayLengthFromTex);
            Debug.Log("LOADING: " + arrayLength);
            byte[] arr = new byte[arrayLength];
            // Values 0 to 3 are the length header, so the text starts at index 4.
            for (int i=4; i<arrayLength+4; i++)
            {
                arr[(i-4)] = ColorToByte(getImageColor(tex, i)); 
            }
            Object.Destroy(tex);
            var storedString = Encoding.UTF8.GetString(arr, 0, arrayLength);

            // The text must contain "$"; without it segments[1] throws, and the catch below turns
            // that into "".
            string[] segments = storedString.Split("$");

            string[] lines = segments[0].Split('\n');
            // Starts at 2 so the size lines, which are themselves digits such as "10", are not
            // turned into stars.
            for (int i = 2; i < lines.Length; i++)
            {
                lines[i] = lines[i].Replace("1", "*");
                lines[i] = lines[i].Replace("2", "**");
                lines[i] = lines[i].Replace("3", "***");
                lines[i] = lines[i].Replace("4", "****");
                lines[i] = lines[i].Replace("5", "*****");
                lines[i] = lines[i].Replace("6", "******");
                lines[i] = lines[i].Replace("7", "*******");
                lines[i] = lines[i].Replace("8", "********");
                lines[i] = lines[i].Replace("9", "*********");
                lines[i] = lines[i].Replace("0", "**********");
            }

            return string.Join("\n", lines)+"$"+segments[1];

        }
        catch (System.Exception)
        {
        }

        // Reached on any exception, including a missing file header or a too-short image.
        return "";
    }

    private static byte[] IntToBytes(int intValue)
    {
        byte[] intBytes = new byte[] {
          (byte)(intValue >> 24),
          (byte)(intValue >> 16),
          (byte)(intValue >> 8),
          (byte)intValue };

        return intBytes;
    }
    /// <summary>
    /// Reads only bytes[3], the lowest-order byte written by IntToBytes.
    /// </summary>
    private static int BytesToInt(byte[] bytes)
    {
        return bytes[3];
    }

    private static Color32 ByteToColor(byte by)
    {
        return new Color32(by, by, by, 255);
    }
    private static byte ColorToByte(Color32 col)
    {
        return col.r;
    }
}
