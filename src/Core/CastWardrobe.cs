using System;

namespace MurderMystery.Core
{
    /// <summary>Cast dress: a second silhouette for the listed characters and a hat
    /// and hat colour picked from a stable hash of the name, with a few fixed
    /// choices for particular characters and no hat for chefs. Purely
    /// presentational; the character's own data and voice are left untouched.</summary>
    public static class CastWardrobe
    {
        public static PlayerCharacterProfile ForCharacter(string name,string role)
        {
            var wardrobe=new PlayerCharacterProfile();
            // The "NPC_" prefix is stripped so scene object names and display names hash and match
            // alike.
            string n=(name??"").Replace("NPC_","");
            foreach(var marker in new[]{"Aurelia","Helena Marsh","Pilot Hana","Vivienne","Contessa","Lady Ashworth","Colette","Isadora","Nadia","Elena Vasquez","Mei the","Mrs. Pemberton","Sasha the Maid","Wanda","Lotte Weiss","Priya Sen","Ada Okafor","Anika Petrescu","Imani Brooks","Giulia Conti","Celia Rook"})
                if(n.IndexOf(marker,StringComparison.OrdinalIgnoreCase)>=0)wardrobe.SilhouetteIndex=1;
            // FNV-1a hash of the name, so each character keeps the same hat.
            uint hash=2166136261u;
            foreach(char c in n)hash=(hash^c)*16777619u;
            // Nine buckets folded onto six hats: values 6 to 8 become hat 0, so about a third of
            // names get hat 0.
            wardrobe.HatIndex=(int)(hash%9u);
            if(wardrobe.HatIndex>=6)wardrobe.HatIndex=0;
            // Dividing by 11 before taking the modulus keeps the colour from following the hat
            // bucket directly.
            wardrobe.HatColorIndex=(int)(hash/11u%6u);
            if(n.Contains("Aurelia")){wardrobe.HatIndex=2;wardrobe.HatColorIndex=1;}
            if(n.Contains("Katsura")){wardrobe.HatIndex=1;wardrobe.HatColorIndex=4;}
            if(n.Contains("Contessa")){wardrobe.HatIndex=2;wardrobe.HatColorIndex=2;}
            if(n.Contains("Vivienne")){wardrobe.HatIndex=3;wardrobe.HatColorIndex=2;}
            // Fixed choices come after the hash and override it. The chef rule comes last, so a
            // chef role removes the hat even for the names above.
            if(n.Contains("Rex")||n.Contains("Helena"))wardrobe.HatIndex=0;
            if((role??"").IndexOf("chef",StringComparison.OrdinalIgnoreCase)>=0)wardrobe.HatIndex=0;
            return wardrobe;
        }
    }
}
