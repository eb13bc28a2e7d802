/// <summary>Idioma del juego: español o inglés (la opción «ingles» de las preferencias, la pone Menu.AplicarGuardado).</summary>
public static class Idioma
{
    public static bool Ingles;
}
