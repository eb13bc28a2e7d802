/*
 * Holds a fixed catalogue of nine collectibles, each with a bilingual title and text and, for the
 * two tapes, a voice clip name, and tracks in PlayerPrefs which ones the player has found. Apuntar
 * marks an entry found and calls Sincronizar, which stores the found count, saves, and awards the
 * "archivo" achievement once every entry is marked. De looks entries up by id and Imagen loads an
 * entry's texture from Resources.
 */
using System.Linq;
using UnityEngine;

// «El archivo». Todas las fotos, hojas, diarios y menciones que el jugador va poniéndose
// delante esta partida. No tienen ningún poder: no abren nada, no cambian nada.
public static class Archivo
{
    /// <summary>
    /// The achievement threshold is Datos.Length, so adding or removing an entry here changes how
    /// many must be found.
    /// </summary>
    public static readonly C[] Datos = new[]
{
        new C { id = "col_foto1", tES = "Foto · verano del 89", tEN = "Photo · summer '89",
            es = "Foto: «Elías, verano del 89». El abuelo en el porche.",
            en = "Photo: \"Elias - summer '89\". Grandpa on the porch." },
        new C { id = "col_foto2", tES = "Foto · octubre del 94", tEN = "Photo · October '94",
            es = "Otra copia de la misma foto. Debajo, con su letra: «octubre del 94». Se ha tachado la cara él mismo, una y otra vez.",
            en = "Another print of the same photo. Underneath, in his handwriting: \"October '94\". He scratched out his own face, over and over." },
        new C { id = "col_foto3", tES = "Polaroid", tEN = "Polaroid",
            es = "Polaroid de la cabaña de noche, hecha desde el bosque. En la ventana está el abuelo, mirando hacia aquí. Esta foto no pudo hacérsela él. Debajo pone: «Me la dejó en el porche».",
            en = "Polaroid of the cabin at night, taken from the woods. Grandpa is in the window, looking this way. He couldn't have taken this one himself. Underneath: \"It left this on the porch.\"" },
        new C { id = "col_periodico1", tES = "Gazette · 1952", tEN = "Gazette · 1952",
            es = "Pine Hollow Gazette, 1952: «Desaparece un leñador cerca del arroyo Blackwater». Su mujer dijo que «volvió a casa esa noche, pero no era él».",
            en = "Pine Hollow Gazette, 1952: \"Woodcutter missing near Blackwater Creek\". His wife said he \"came home that night, but he wasn't right\"." },
        new C { id = "col_periodico2", tES = "Gazette · 1971", tEN = "Gazette · 1971",
            es = "1971: «Desaparece una vecina; su marido dice que volvió a casa». Margaret Moreno. La abuela. Elías no le abrió la puerta.",
            en = "1971: \"Local woman vanishes; husband says she came home\". Margaret Moreno. Grandma. Elias didn't open the door." },
        new C { id = "col_periodico3", tES = "Gazette · 1989", tEN = "Gazette · 1989",
            es = "1989: «Un cazador dice haber visto a un hombre muy alto entre los árboles». Junto a la casa de los Moreno. «Nunca parpadeaba. Cuando levanté el rifle, sonrió.» El sheriff no encontró nada.",
            en = "1989: \"Hunter reports tall man standing in the trees\". Near the Moreno place. \"It never blinked. When I raised my rifle, it smiled.\" The sheriff found nothing." },
        new C { id = "col_cinta1", tES = "Cinta 1 · noviembre del 71", tEN = "Tape 1 · November '71",
            voz = "cinta_elias_1",
            es = "«Cinta uno. Noviembre del setenta y uno. Margaret salió a por leña el martes y no volvió. Anoche llamó a la puerta. Era su voz. Decía mi nombre como lo decía ella. Pero Margaret nunca llamaba a la puerta de su propia casa. No abrí.»",
            en = "\"Tape one. November, nineteen seventy-one. Margaret went out for firewood on Tuesday and never came back. Last night she knocked on the door. It was her voice. She said my name the way she always said it. But Margaret never knocked on the door of her own house. I didn't open it.\"" },
        new C { id = "col_cinta2", tES = "Cinta 2 · otoño del 89", tEN = "Tape 2 · fall of '89",
            voz = "cinta_elias_2",
            es = "«Cinta dos. Otoño del ochenta y nueve. Me he traído un cachorro. Le he puesto Duke. Los perros lo oyen antes que uno. Cuando Duke ladra al bosque, cierro y no miro por la ventana. Lo malo es cuando se calla de golpe. Esas noches no duermo.»",
            en = "\"Tape two. Fall of eighty-nine. I got myself a pup. Named him Duke. Dogs hear it before a man does. When Duke barks at the woods, I lock up and I don't look out the window. The bad nights are when he goes quiet all at once. Those nights I don't sleep.\"" },
        new C { id = "col_mapa", tES = "El mapa del abuelo", tEN = "Grandpa's map",
            es = "Un mapa dibujado a mano: la cabaña, la caseta de Duke, el camino a Pine Hollow, Cold Creek... y todo lo del otro lado del arroyo tachado en rojo: «NO CRUZAR DE NOCHE».",
            en = "A hand-drawn map: the cabin, Duke's doghouse, the road to Pine Hollow, Cold Creek... and everything beyond the creek scratched over in red: \"DO NOT CROSS AFTER DARK\"." },
    };

    /// <summary>
    /// One entry: id is the lookup key, tES and tEN are short titles and es and en the full texts
    /// per language; voz is set only on the tape entries and stays null on the rest.
    /// </summary>
    public class C
    {
        public string id, tES, tEN, es, en, voz;
    }

    /// <summary>
    /// Linear search over Datos; returns null for an unknown id.
    /// </summary>
    public static C De(string id) => Datos.FirstOrDefault(d => d.id == id);
    /// <summary>
    /// The key prefixes the id with "col_" again, so "col_foto1" is stored under "col_col_foto1";
    /// any stored value other than 1 counts as not found.
    /// </summary>
    public static bool Tiene(string id) => PlayerPrefs.GetInt("col_" + id, 0) == 1;
    /// <summary>
    /// Recomputed from PlayerPrefs on each read, one lookup per entry, never cached.
    /// </summary>
    public static int Encontrados => Datos.Count(d => Tiene(d.id));

    public static void Apuntar(string id)
    {
        // Unknown ids are ignored, so they never write a flag or touch the stored count.
        if (De(id) == null) return;
        if (!Tiene(id)) PlayerPrefs.SetInt("col_" + id, 1);
        // Runs even when the entry was already found, so the count write check, the save and the
        // achievement check repeat on every call.
        Sincronizar();
    }

    public static void Sincronizar()
    {
        int n = Encontrados;
        // Writes only when the stored count differs; Save below runs either way.
        if (PlayerPrefs.GetInt("coleccionables", 0) != n) PlayerPrefs.SetInt("coleccionables", n);
        PlayerPrefs.Save();
        // All nine flags must be set for this to fire.
        if (n >= Datos.Length) Logros.Dar("archivo");
    }

    /// <summary>
    /// Returns null when no texture exists at that path.
    /// </summary>
    public static Texture2D Imagen(string id) =>
        Resources.Load<Texture2D>("Coleccionables/" + id);
}
