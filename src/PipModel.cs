/*
 * Builds the Pip character as a tree of generated meshes under the rig transform passed to Build.
 * Surface does all the mesh building. Oval, Tube, Stroke and Patch are parametric samplers that
 * feed it, and the body parts call them with hand-set coordinates. Build first fills the lazily
 * cached static materials, which Head, Sleeve and Boot also read. It then sculpts the parka and
 * its gear, adds the head, sleeves and boots, and combines the meshes per node. Last, it adds a
 * hidden snowball under the throwing arm.
 */
using System;
using UnityEngine;
namespace SnowballSquad {
    // Procedural modeling of the Pip character. Each part is sculpted on a parametric
    // surface (a shaped shell radius plus secondary sinusoids for soft folds and drape)
    // or swept along a curve, then given its own material: warm skin, amber eyes,
    // dark chestnut hair, parka trim, ochre knit, charcoal rubber and navy clothing.
    public static class PipModel {
        /// <summary>
        /// Shared by every Build call. Materials fills them together, once, and Head, Sleeve, Boot
        /// and Build all read them.
        /// </summary>
        static Material hair,iris,pupil,canvas,gold,rubber,skin,lips;
        /// <summary>
        /// Wraps WorldArt.Material and sets the shader's "_Glossiness" float, which defaults to .20
        /// when no gloss is given.
        /// </summary>
        static Material Mat(string n,Color c,float gloss=.20f){var m=WorldArt.Material(n,c);m.SetFloat("_Glossiness",gloss);return m;}
        static void Materials(){
            // All eight fields are assigned together, so a live hair material stands for the whole
            // set. Unity's bool conversion also treats a destroyed Material as false, so the set
            // is then rebuilt.
            if(hair) return;
            hair=Mat("Pip dark chestnut hair",new Color(.055f,.033f,.019f),.20f);
            iris=Mat("Pip amber iris",new Color(.23f,.105f,.027f),.60f);pupil=Mat("Pip pupil",new Color(.012f,.009f,.007f),.65f);
            canvas=Mat("Pip tan canvas",new Color(.52f,.36f,.18f),.20f);gold=Mat("Pip ochre knit",new Color(.91f,.52f,.08f),.20f);
            rubber=Mat("Pip charcoal rubber",new Color(.055f,.072f,.077f),.20f);skin=Mat("Pip warm complexion",new Color(.72f,.365f,.155f),.28f);lips=Mat("Pip smile crease",new Color(.22f,.064f,.018f),.20f);
        }
        /// <summary>
        /// SetParent with worldPositionStays false keeps p as an offset in the parent's local
        /// space.
        /// </summary>
        static Transform Node(string name,Transform parent,Vector3 p){Transform t=new GameObject(name).transform;t.SetParent(parent,false);t.localPosition=p;return t;}
        // The single parametric surface primitive. sample maps two parameters to local coordinates;
        // normals are recalculated and averaged across the wrap-around seam of each row.
        static GameObject Surface(string name,Transform parent,Material mat,Func<float,float,Vector3> sample,int rows=28,int sides=40){
            // The grid has one extra row and column so that UVs span 0..1 and the seam column is
            // duplicated. The defaults give 29*41=1189 vertices and 28*40*6=6720 indices.
            Vector3[] v=new Vector3[(rows+1)*(sides+1)];Vector2[] st=new Vector2[v.Length];int[] t=new int[rows*sides*6];int q=0;
            // Vertices are stored row-major: t runs 0..1 over rows and u runs 0..1 over sides. The
            // UV takes u as x and t as y.
            for(int i=0;i<=rows;i++)for(int s=0;s<=sides;s++){int k=i*(sides+1)+s;v[k]=sample(i/(float)rows,s/(float)sides);st[k]=new Vector2(s/(float)sides,i/(float)rows);}
            // Each cell becomes two triangles. b is the same column one row further on, so a, b,
            // a+1, b+1 form the quad's corners.
            for(int i=0;i<rows;i++)for(int s=0;s<sides;s++){int a=i*(sides+1)+s,b=a+sides+1;t[q++]=a;t[q++]=b;t[q++]=a+1;t[q++]=a+1;t[q++]=b;t[q++]=b+1;}
            // RecalculateNormals gives each duplicated seam vertex a normal from one side only.
            // That would show a shading crease, so the next step repairs it.
            Mesh mesh=new Mesh{name=name,vertices=v,uv=st,triangles=t};mesh.RecalculateNormals();mesh.RecalculateBounds();
            // The u=0 and u=1 vertices of each row get the same averaged normal. This only hides
            // the seam when sample returns the same point at u=0 and u=1, as closed samplers built
            // on u*2π do.
            Vector3[] normals=mesh.normals;for(int i=0;i<=rows;i++){int first=i*(sides+1),last=first+sides;Vector3 avg=(normals[first]+normals[last]).normalized;normals[first]=normals[last]=avg;}mesh.normals=normals;
            // sharedMesh and sharedMaterial assign the objects directly, without per-renderer
            // instances. The mesh is then handed to GeneratedMeshLifetime.Own with its object.
            GameObject o=new GameObject(name,typeof(MeshFilter),typeof(MeshRenderer));o.transform.SetParent(parent,false);o.GetComponent<MeshFilter>().sharedMesh=mesh;o.GetComponent<MeshRenderer>().sharedMaterial=mat;GeneratedMeshLifetime.Own(o,mesh);return o;
        }
        /// <summary>
        /// Unnormalized Gaussian bump. It is 1 at center and e^-1≈.37 at one width away, so
        /// G(.62,.82,.2)≈.37.
        /// </summary>
        static float G(float x,float center,float width){return Mathf.Exp(-Mathf.Pow((x-center)/width,2f));}
        /// <summary>
        /// Keeps the sign and raises the magnitude to power. A power below 1 pushes values toward
        /// ±1 and squares off round sections: Signed(.5,.55)≈.68 and Signed(-.5,.72)≈-.61.
        /// </summary>
        static float Signed(float x,float power){return Mathf.Sign(x)*Mathf.Pow(Mathf.Abs(x),power);}
        /// <summary>
        /// Ellipsoid at 12 by 20 resolution. t runs from the bottom pole (y=c.y-r.y) to the top,
        /// and u runs around, so both poles collapse to single points.
        /// </summary>
        static GameObject Oval(string n,Transform p,Vector3 c,Vector3 r,Material m){return Surface(n,p,m,(t,u)=>{float a=u*Mathf.PI*2,b=t*Mathf.PI;return c+new Vector3(Mathf.Sin(b)*Mathf.Cos(a)*r.x,-Mathf.Cos(b)*r.y,Mathf.Sin(b)*Mathf.Sin(a)*r.z);},12,20);}
        /// <summary>
        /// Tube takes the path tangent from a ±.002 difference clamped to 0..1. It builds its frame
        /// by crossing that tangent with forward, and falls back to right when the tangent lies
        /// along forward and the cross product vanishes. Stroke sweeps a quadratic Bezier that
        /// passes through a and c but only bends toward b; its midpoint is .25a+.5b+.25c. Patch is
        /// an ellipsoid whose terms are raised to .55, which gives flatter faces and rounder edges
        /// than Oval.
        /// </summary>
        static GameObject Tube(string n,Transform p,Material m,Func<float,Vector3> path,Func<float,Vector2> radius,int rows=24,int sides=16){return Surface(n,p,m,(t,u)=>{Vector3 d=(path(Mathf.Min(1,t+.002f))-path(Mathf.Max(0,t-.002f))).normalized;Vector3 side=Vector3.Cross(d,Vector3.forward).normalized;if(side.sqrMagnitude<.1f)side=Vector3.right;Vector3 up=Vector3.Cross(side,d).normalized;Vector2 rr=radius(t);float a=u*Mathf.PI*2;return path(t)+side*(Mathf.Cos(a)*rr.x)+up*(Mathf.Sin(a)*rr.y);},rows,sides);}        static void Stroke(string n,Transform p,Material m,Vector3 a,Vector3 b,Vector3 c,float r){Tube(n,p,m,t=>(1-t)*(1-t)*a+2*t*(1-t)*b+t*t*c,t=>Vector2.one*r,12,8);}        static void Patch(string n,Transform p,Vector3 c,Vector3 r,Material m){Surface(n,p,m,(t,u)=>{float theta=t*Mathf.PI,phi=u*Mathf.PI*2;Vector3 s=new Vector3(Signed(Mathf.Sin(theta)*Mathf.Cos(phi),.55f)*r.x,-Signed(Mathf.Cos(theta),.55f)*r.y,Signed(Mathf.Sin(theta)*Mathf.Sin(phi),.55f)*r.z);return c+s;},16,24);}

        /// <summary>
        /// Outputs the torso node, the throwing shoulder, both boots and the hidden snowball. The
        /// left sleeve node is not returned.
        /// </summary>
        public static void Build(Transform rig,Material coat,Material seam,out Transform body,out Transform arm,out Transform leftFoot,out Transform rightFoot,out Transform ball){
            // Materials must run before any part reads gold, rubber, canvas, skin or hair.
            Materials();body=Node("Pip tailored torso and head",rig,Vector3.zero);
            Surface("Pip continuous tailored parka",body,coat,(t,u)=>{
                // The parka rises from y=.65 at t=0 to 1.44 at t=1.
                float y=.65f+t*.79f,phi=u*Mathf.PI*2;
                // The shell widens at the hem and neck through the cosine and bulges around t=.82
                // for the shoulders. taper is about .91 at t=.1 and .63 at the clamped ends, so
                // the ends are drawn in but left open. The clamp keeps sin above zero.
                float shell=.34f+.025f*Mathf.Cos(t*Mathf.PI*2)+.04f*G(t,.82f,.2f);float taper=Mathf.Pow(Mathf.Sin(Mathf.PI*Mathf.Clamp(t,.001f,.999f)),.08f);
                // cos(6πt) peaks at t=0, 1/3, 2/3 and 1. The 14th power narrows these peaks into
                // thin 1.9% inward folds and leaves the factor at 1 elsewhere, such as at t=1/6.
                float fabricDraping=1-.019f*Mathf.Pow(.5f+.5f*Mathf.Cos(t*6*Mathf.PI),14);
                // Depth is .245 against a width of .34, so the body is flatter front to back. The
                // .72 exponent squares the section.
                return new Vector3(Signed(Mathf.Cos(phi),.72f)*shell*taper*fabricDraping,y,Signed(Mathf.Sin(phi),.72f)*(.245f+.017f*G(t,.55f,.3f))*taper*fabricDraping);},44,48);
            // Jacket hardware and utility seams: center zipper, shoulder strap buckles and bottom pockets.
            Stroke("Parka center zip",body,seam,new Vector3(0,.69f,.263f),new Vector3(0,1.03f,.278f),new Vector3(0,1.39f,.240f),.014f);
            // side takes only -1 and +1, mirroring each piece across x.
            for(int side=-1;side<=1;side+=2){
                Patch("Shaped cargo pocket",body,new Vector3(side*.215f,.84f,.257f),new Vector3(.115f,.125f,.033f),seam);
                Patch("Curved pocket flap",body,new Vector3(side*.215f,.93f,.295f),new Vector3(.122f,.043f,.022f),coat);
                Oval("Brass pocket snap",body,new Vector3(side*.240f,.913f,.321f),new Vector3(.023f,.023f,.009f),gold);
                // The control point at y=1.66 arcs the strap over the shoulder, from the front
                // pocket to z=-.31 on the back. Its midpoint lands at y≈1.39.
                Stroke("Shoulder canvas strap",body,canvas,new Vector3(side*.30f,.94f,.26f),new Vector3(side*.37f,1.66f,.21f),new Vector3(side*.28f,1.29f,-.31f),.034f);
                Patch("Strap buckle",body,new Vector3(side*.328f,1.20f,.29f),new Vector3(.044f,.050f,.015f),rubber);
            }
            Stroke("Chest zipper",body,gold,new Vector3(.19f,1.13f,.278f),new Vector3(.19f,1.23f,.28f),new Vector3(.19f,1.32f,.261f),.009f);
            Patch("Zip pull",body,new Vector3(.19f,1.285f,.29f),new Vector3(.017f,.036f,.011f),gold);
            // Centred behind the neck at z=-.055 and drawn with the seam material rather than the
            // coat.
            Oval("Soft down hood",body,new Vector3(0,1.43f,-.055f),new Vector3(.39f,.185f,.28f),seam);
            // Flowing scarf and layered fringe: explicit draped bands keep the ochre accent connected.
            Surface("Draped ochre scarf",body,gold,(t,u)=>{float phi=u*Mathf.PI*2,z=.27f+.045f*Mathf.Sin(t*Mathf.PI);return new Vector3(Mathf.Cos(phi)*z,1.425f+t*.13f-.085f*Mathf.Max(0,Mathf.Sin(phi)),Mathf.Sin(phi)*z);},16,48);
            // The tail runs from x=.13 to .53 and back toward z=-.35. Its y lifts with the sine
            // and drops by .24t², ending at 1.23. Its section is a flat .10 by .027 ribbon that
            // narrows 22% toward the tip.
            Tube("Flowing scarf tail",body,gold,t=>new Vector3(.13f+.40f*t,1.47f+.08f*Mathf.Sin(t*Mathf.PI)-.24f*t*t,-.23f-.12f*t),t=>new Vector2(.10f*(1-.22f*t),.027f),24,16);
            // Six strands are spaced .025 apart, from x=.455 to .58, and hang near the tail's end.
            for(int i=0;i<6;i++){float x=.455f+i*.025f;
                Stroke("Scarf fringe",body,gold,new Vector3(x,1.26f,-.35f),new Vector3(x+.03f,1.19f,-.36f),new Vector3(x+.025f,1.17f,-.34f),.008f);}
            // Negative z puts the pack and its pieces behind the parka's back.
            Patch("Canvas backpack main volume",body,new Vector3(0,1.08f,-.345f),new Vector3(.28f,.29f,.125f),canvas);
            Patch("Backpack lid",body,new Vector3(0,1.30f,-.400f),new Vector3(.29f,.09f,.10f),canvas);Patch("Backpack utility pocket",body,new Vector3(0,.97f,-.475f),new Vector3(.22f,.11f,.045f),canvas);
            for(int s=-1;s<=1;s+=2){Patch("Backpack leather closure",body,new Vector3(s*.14f,1.10f,-.49f),new Vector3(.027f,.15f,.014f),WorldArt.Leather);Patch("Backpack buckle",body,new Vector3(s*.14f,1.13f,-.514f),new Vector3(.040f,.031f,.010f),rubber);}
            // The head is parented to body, so the body combine below includes it.
            Head(body);
            // The two shoulder nodes sit at x=±.30. Sleeve mirrors its parts with the same sign.
            Transform l=Node("Pip left sleeve",body,new Vector3(-.30f,1.33f,0));Sleeve(l,coat,-1);
            arm=Node("Pip throwing shoulder",body,new Vector3(.30f,1.33f,0));Sleeve(arm,coat,1);
            // The boots are parented to rig, not body, so the body combine leaves them out. Boot
            // combines each of them itself.
            ball=null;leftFoot=Boot(rig,-.24f);rightFoot=Boot(rig,.24f);
            // Combine each part's meshes once the sleeves are fully authored.
            WorldArt.CombineDirectMeshes(l);WorldArt.CombineDirectMeshes(arm);WorldArt.CombineDirectMeshes(body);
            // The snowball is added only after the arm's combine call, so that call never sees it.
            // A radius .5 sphere scaled by .24 gives a .12 radius. It starts inactive.
            ball=Oval("Charging snowball",arm,Vector3.zero,Vector3.one*.5f,WorldArt.White).transform;ball.localPosition=new Vector3(.24f,-.43f,.30f);ball.localScale=Vector3.one*.24f;ball.gameObject.SetActive(false);
        }
        static void Head(Transform p){
            // The face, cheeks and chin are part of one smooth face sculpt: the jaw and cheeks are
            // graduated radial contributions rather than separate ball meshes.
            Surface("Pip unified facial sculpt",p,skin,(t,u)=>{
                // The face spans y=1.48 to 2.13.
                float y=1.48f+t*.65f,phi=u*Mathf.PI*2;
                // A half-circle profile over t, centred at .51. It is 0 at the chin and 1 at
                // t=.51, and about .28 at the top (t=1), which stays open. Max keeps the square
                // root's argument from going negative.
                float profile=Mathf.Sqrt(Mathf.Max(0,1-Mathf.Pow((t-.51f)/.51f,2)));
                // Width widens from 91% to full near t=.44.
                float x=Mathf.Cos(phi)*.335f*profile*(.91f+.09f*G(t,.44f,.20f)),
                      z=Mathf.Sin(phi)*.285f*profile;
                // Only the front half, where sin(phi)>0, is sculpted. The 8th power confines the
                // effect to a narrow band facing +z.
                if(Mathf.Sin(phi)>0){float front=Mathf.Pow(Mathf.Sin(phi),8);
                    // The first term is a ridge at t=.43 kept to the midline by G(x,0,.09). The
                    // other two fill out the lower face at t=.28 and the upper face at t=.64. x
                    // here is the already sculpted width.
                    z+=front*(.043f*G(t,.43f,.12f)*G(x,0,.09f)+.024f*G(t,.28f,.11f)+.016f*G(t,.64f,.10f));
                    // Twin bumps at x=±.18 around t=.35. They are not scaled by front, so they
                    // span the whole front half.
                    z+=.025f*G(t,.35f,.13f)*(G(x,-.18f,.08f)+G(x,.18f,.08f));}
                return new Vector3(x,y,z+.015f);},52,64);
            for(int side=-1;side<=1;side+=2){
                Oval("Attached ear",p,new Vector3(side*.325f,1.77f,.005f),new Vector3(.062f,.098f,.047f),skin);
                Oval("Ear concha",p,new Vector3(side*.354f,1.77f,.037f),new Vector3(.024f,.052f,.013f),WorldArt.Blush);
                // Yaw of side*15 degrees turns each eye outward, and its parts are placed in this
                // rotated local space.
                Transform eye=Node("Pip expressive eye",p,new Vector3(side*.135f,1.825f,.288f));eye.localRotation=Quaternion.Euler(0,side*15,0);
                // The -side offset shifts the iris toward the nose in both eyes.
                Oval("Ivory sclera",eye,Vector3.zero,new Vector3(.082f,.087f,.019f),WorldArt.Cream);Oval("Amber iris",eye,new Vector3(-side*.008f,-.005f,.015f),new Vector3(.044f,.055f,.010f),iris);
                Oval("Deep pupil",eye,new Vector3(-side*.008f,-.003f,.026f),new Vector3(.028f,.041f,.007f),pupil);
                // The offset is not mirrored, so both highlights sit on the same side.
                Oval("Eye light",eye,new Vector3(-.022f,.024f,.032f),new Vector3(.014f,.016f,.006f),WorldArt.White);
                // The raised control point arches the lid to a peak of y≈.079 at its middle.
                Stroke("Upper eyelid",eye,hair,new Vector3(-.080f,.012f,.005f),new Vector3(0,.145f,.019f),new Vector3(.080f,.012f,.005f),.012f);
                Stroke("Lower eyelid",eye,skin,new Vector3(-.077f,-.018f,.005f),new Vector3(0,-.111f,.014f),new Vector3(.077f,-.018f,.005f),.009f);
                Stroke("Expressive eyebrow",p,hair,new Vector3(side*.052f,1.96f,.282f),new Vector3(side*.140f,2.008f,.273f),new Vector3(side*.237f,1.940f,.222f),.022f);
                // index and sign give each closure fixed per-iteration values. Each lock drops
                // .085 below the last and slopes down .115 along its length. Its radius, sin(π
                // t^.40), tapers to .001 at both ends and peaks near t≈.18, so it is thickest
                // close to the root.
                for(int i=0;i<3;i++){int index=i;int sign=side;
                    // Temple locks layer overlapping swept tapered strokes that hug the lateral
                    // flank of the head, so the hair has visible structure and still reads as one
                    // chestnut mass continuous with the scalp and the fringe.
                    Tube("Swept temple hair lock",p,hair,t=>new Vector3(sign*(.270f+.055f*Mathf.Sin(t*2.6f)),2.070f-.085f*index-.115f*t,.060f+.100f*(1-t)),t=>new Vector2(.043f*Mathf.Sin(Mathf.PI*Mathf.Pow(t,.40f))+.001f,.025f*Mathf.Sin(Mathf.PI*Mathf.Pow(t,.40f))+.001f),16,12);}
                // Each eye's parts are combined under their own rotated node.
                WorldArt.CombineDirectMeshes(eye);}
            // The control point sits lower and further forward than the ends, so the line dips
            // into a curved smile.
            Stroke("Warm curved smile",p,lips,new Vector3(-.10f,1.665f,.263f),new Vector3(0,1.615f,.315f),new Vector3(.115f,1.686f,.256f),.008f);
            Stroke("Lower lip",p,skin,new Vector3(-.075f,1.650f,.270f),new Vector3(0,1.616f,.290f),new Vector3(.074f,1.656f,.275f),.009f);
            // One continuous chestnut cranial mass with a crest at the front that sweeps up and over the crown.
            Surface("Continuous chestnut hair mass",p,hair,(t,u)=>{
                // crest is nonzero only on the front half and peaks straight ahead.
                float phi=u*Mathf.PI*2,crest=Mathf.Pow(Mathf.Max(0,Mathf.Sin(phi)),4);
                // The lower edge sits at 1.69 at the back and sides and rises to 2.04 at the front
                // centre. It then blends up to a shared top at 2.105.
                float profile=1.69f+.35f*crest,@base=Mathf.Lerp(profile,2.105f,t);
                // An elliptical falloff centred at y=1.82 with half-height .37. It gives about .94
                // at y=1.69 and .64 at the top. Max guards values past the ellipse.
                float half=Mathf.Sqrt(Mathf.Max(0,1-Mathf.Pow((@base-1.82f)/.37f,2)));
                return new Vector3(Mathf.Cos(phi)*.344f*half,@base,Mathf.Sin(phi)*.296f*half+.009f);},22,48);
            // Strands start .11 apart in x and .045 lower each. Their tapered radius peaks near
            // t≈.21.
            for(int i=0;i<5;i++){int index=i;
                // The swept fringe is layered from several overlapping tapered strokes
                // that fall from the front crest across the forehead.
                Tube("Sculpted swept fringe",p,hair,t=>new Vector3(.2f-.11f*index-.19f*t,2.1f-.045f*index-.105f*Mathf.Sin(t*2.8f),.16f+.13f*Mathf.Sin(t*2.2f)),t=>new Vector2(.058f*Mathf.Sin(Mathf.PI*Mathf.Pow(t,.45f))+.001f,.030f*Mathf.Sin(Mathf.PI*Mathf.Pow(t,.45f))+.001f),22,14);}
            // Beanie: a closed, rounded navy knit mass with a rolled brim and vertical rib strokes.
            Surface("Navy knitted beanie",p,WorldArt.Navy,(t,u)=>{
                // cos(πt/2) closes the dome to a point at the top, at y=2.325.
                float phi=u*Mathf.PI*2;float half=.363f*Mathf.Cos(t*Mathf.PI*.5f);
                // A ±.6% ripple with 36 ribs around the beanie.
                float radial=1+.006f*Mathf.Cos(phi*36);
                // Depth is scaled .89 and shifted -.015, matching the brim and rib strokes.
                return new Vector3(Mathf.Cos(phi)*half*radial,2.055f+.27f*Mathf.Sin(t*Mathf.PI*.5f),Mathf.Sin(phi)*half*.89f*radial-.015f);},24,64);
            Surface("Rolled beanie brim",p,WorldArt.Navy,(t,u)=>{
                // The brim bulges .020 at mid-height.
                float phi=u*Mathf.PI*2;float radius=.356f+.020f*Mathf.Sin(t*Mathf.PI);
                // The .020 cos(phi) term tilts the brim, raising it on the +x side and lowering it
                // on -x.
                return new Vector3(Mathf.Cos(phi)*radius,2.025f+t*.105f+.020f*Mathf.Cos(phi),Mathf.Sin(phi)*radius*.90f-.015f);},12,64);
            // Thirty-two ribs are spaced 11.25 degrees apart.
            for(int i=0;i<32;i++){float phi=i*Mathf.PI*2/32;
                Stroke("Knit rib",p,WorldArt.Navy,new Vector3(Mathf.Cos(phi)*.372f,2.045f,Mathf.Sin(phi)*.333f-.015f),new Vector3(Mathf.Cos(phi)*.378f,2.09f,Mathf.Sin(phi)*.339f-.015f),new Vector3(Mathf.Cos(phi)*.361f,2.127f,Mathf.Sin(phi)*.325f-.015f),.005f);}
            // Small yarn tufts grow out of the pompom mass rather than a single ball, so the fiber is readable.
            Oval("Cream pompom",p,new Vector3(.025f,2.350f,-.025f),Vector3.one*.115f,WorldArt.Cream);
            // Each step of 2.39996 radians is about .38 turn, so consecutive tufts land far apart
            // around the ball.
            for(int i=0;i<16;i++){float a=i*2.39996f;
                Oval("Pompom yarn tuft",p,new Vector3(.025f+Mathf.Cos(a)*.088f,2.350f+Mathf.Sin(i*1.7f)*.070f,-.025f+Mathf.Sin(a)*.088f),Vector3.one*.034f,WorldArt.Cream);}
        }
        static void Sleeve(Transform p,Material coat,int side){
            // side mirrors every part of the sleeve across x.
            Oval("Rounded parka shoulder",p,new Vector3(side*.045f,-.045f,.025f),new Vector3(.145f,.160f,.125f),coat);
            // The sleeve ends at (side*.22, -.38, .105). Its radius tapers from .14 to .105, with
            // 2.8% crease dips at t=0, 1/3, 2/3 and 1.
            Tube("Continuous shaped sleeve",p,coat,t=>new Vector3(side*(.030f+.190f*t),-.380f*t,.025f+.080f*t*t),t=>{float fabricCrease=1-.028f*Mathf.Pow(.5f+.5f*Mathf.Cos(t*6*Mathf.PI),10);return new Vector2((.140f-.035f*t)*fabricCrease,(.140f-.035f*t)*.9f*fabricCrease);}, 28, 24);
            // The cuff starts at the sleeve's end and continues outward and down.
            Tube("Fleece cuff",p,WorldArt.Cream,t=>new Vector3(side*(.205f+.025f*t),-.360f-.055f*t,.100f),t=>Vector2.one*(.111f+.010f*Mathf.Sin(t*Mathf.PI)),8,24);
            Oval("Shaped snow mitten",p,new Vector3(side*.240f,-.49f,.128f),new Vector3(.103f,.155f,.083f),WorldArt.Navy);
            Oval("Mitten thumb",p,new Vector3(side*.16f,-.455f,.18f),new Vector3(.055f,.089f,.051f),WorldArt.Navy);
            // Each stroke crosses the centre and runs both ways. Three strokes 60 degrees apart
            // make a six-armed star.
            for(int i=0;i<3;i++){
                float a=i*Mathf.PI/3;Vector3 c=new Vector3(side*.24f,-.49f,.209f),d=new Vector3(Mathf.Cos(a),Mathf.Sin(a),0)*.045f;
                Stroke("Mitten snowflake embroidery",p,WorldArt.Cream,c-d,c,c+d,.004f);
            }
        }
        static Transform Boot(Transform root,float x){
            // A negative x selects the left name.
            Transform t=Node(x<0?"Pip left boot and trouser":"Pip right boot and trouser",root,new Vector3(x,.23f,.07f));
            // Trouser leg, reinforced knee and rubber sole are continuous geometry, not stacked primitives.
            Tube("Shaped trouser leg",t,WorldArt.Navy,m=>new Vector3(0,.12f+m*.46f,-.06f-.018f*Mathf.Sin(m*Mathf.PI)),m=>new Vector2(.118f+.012f*Mathf.Sin(m*5*Mathf.PI),.113f),24,24);
            Patch("Reinforced knee",t,new Vector3(0,.39f,.041f),new Vector3(.087f,.087f,.018f),rubber);
            Surface("Sculpted snow boot upper",t,WorldArt.TealShade,(u,v)=>{
                // The foot narrows from .145 by .244 at the sole to .113 by .114 at the top. The
                // forward offset shifts from .09 to -.04, so the toe reaches forward only at the
                // base.
                float phi=v*Mathf.PI*2;float rx=.145f-.032f*u,rz=.244f-.13f*u;
                // The upper spans y=-.14 to .16.
                return new Vector3(Signed(Mathf.Cos(phi),.72f)*rx,-.14f+u*.300f,Signed(Mathf.Sin(phi),.70f)*rz+.09f-.13f*u);},20,32);
            Patch("Rubber tread sole",t,new Vector3(0,-.175f,.078f),new Vector3(.157f,.041f,.250f),rubber);
            Patch("Protective toe cap",t,new Vector3(0,-.096f,.245f),new Vector3(.144f,.069f,.077f),rubber);
            Tube("Boot fleece collar",t,WorldArt.Cream,m=>new Vector3(0,.14f+m*.055f,-.043f),m=>new Vector2(.126f+.008f*Mathf.Sin(m*Mathf.PI),.118f),8,28);
            // Each lace steps .065 higher and .062 further back to follow the slope of the upper.
            for(int i=0;i<3;i++){float lace=-.05f+i*.065f,depth=.190f-i*.062f;
                Stroke("Ochre boot lace",t,gold,new Vector3(-.107f,lace,depth),new Vector3(0,lace-.009f,depth+.025f),new Vector3(.107f,lace,depth),.009f);}
            // The boot's meshes are combined before the node is returned as a foot.
            WorldArt.CombineDirectMeshes(t);return t;
        }
    }
}
