/*
 * Builds and animates the figure of one constellation as three meshes on named children: star
 * sprites, connecting lines and random dust quads. Set must run first. It loads the star graph,
 * squeezes real distances into a compact scene depth, picks a head star and orders the stars into
 * animation steps outward from it along the arcs, then bakes positions, sizes, colors and
 * appearance times into the meshes. UpdateParameters supplies the target visibility, delay and
 * size factor, and Update turns them each frame into shader parameters and step sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class StarGraph : MonoBehaviour
	{

		//Члены
		
		Constellation constellation;
		Transform Vertices;													//Дочерний объект с рендерером вершин
		Renderer verticesRenderer;											//Рендерер вершин
		Transform Lines;													//Дочерний объект с рендерером дуг
		Renderer linesRenderer;												//Рендерер дуг
		Transform FakeStars;												//Дочерний объект с рендерером пыли в межзвездном пространстве
		Renderer fakeStarsRenderer;											//Рендерер пыли в межзвездном пространстве
		double constellationRadius;											//Радиус описанной сферы сузвездия
		Vector3D constellationCenter = Vector3D.zero;						//Центр описанной сферы сузвездия
		[HideInInspector]
		public Vector3D rotationCenter = Vector3D.zero;						//Центр поворота сузвездия
		Dictionary<Star, Vector3> starPos = new Dictionary<Star, Vector3>();//Соотвествия звезд и позиций в сцене (обобщенной)
		Dictionary<Star, int> starOrder = new Dictionary<Star, int>();		//Соответствия звезд и порядковых значений для анимации
		/// <summary>
		/// After Set this holds the index of the last animation step, because the steps are
		/// redistributed.
		/// </summary>
		int Depth = 0;														//Длина самого длинного пути от головной звезды
		Graph<Star> graph;													//Граф-скелет созвездия
		
		double minParsecDistance = double.PositiveInfinity;					//Ближайшдая к земле звезда
		double maxParsecDistance = 0; 										//Самая далёкая звезда
		/// <summary>
		/// The element at index count/2 of the sorted distances, which is the upper middle one when
		/// the count is even.
		/// </summary>
		double medianParsecDistance;										//Медианная дистанция (используется для изменения масштаба звезд в сцене)
		double distanceCoef1, distanceCoef2;								//Переменные для fakeDistance
		
		/// <summary>
		/// Both hold negated magnitudes, so the brightest star gives the largest value, which is
		/// stored in maxMagnitude.
		/// </summary>
		double minMagnitude = double.PositiveInfinity;						//Звездная величина самой яркой звезды
		double maxMagnitude = double.NegativeInfinity;						//Звездная величина самой слабой звезды
		
		public float starBaseScale = 5f;									//Стандартный размер звезды
		public float starSelectedScale = 20f;								//Размер звезды, когда выбрано созвездие
		public float starInfoScale = 24f;									//Размер звезды, когда открыто окно информации
		public float lineBaseWidth = 1.5f;									//Стандартная ширина дуги
		public float lineSelectedWidth = 3f;								//Ширина дуги при выбранном созвездии
		public float lineBaseAlpha = 0.4f;									//Стандартная прозрачность дуги
		public float lineInfoAlpha = 0.2f;									//Прозрачность при высвеченном окне информации
		public float lineOffset = 4f;										//Зазор между звезд и прямой
		public float lineFade = 40f;										//Длина переходной зоны между линией и звездой
		
		float visibilityAnimationTime;										//Начальное время анимации проявления
		float selectionAnimationTime;										//Начальное время анимации выбора
		
		float AnimationTime = 1.5f;											//Полное время анимации
		float StepTime = 0.15f;												//Время одного шага анимации
		float stepTime;														//Вычисленное время шага анимации
		int soundTrack = 0;													//Используется для проигрывания звука при преходе анимации на новый слой 
		
		Vector2[] uvTemplate = new Vector2[]								//Информация для uv координат
		{
			new Vector2(0, 0), 
			new Vector2(0, 1), 
			new Vector2(1, 0), 
			new Vector2(1, 1)
		};
														
		/// <summary>
		/// Set by UpdateParameters to 1 + 0.25 * magnitude.
		/// </summary>
		float magCoef = 1;										
		
		/// <summary>
		/// Moved toward 0 or 1 by UpdateParameters; the animations in Update start only at exactly
		/// 1 and reset only at exactly 0.
		/// </summary>
		float _alpha;														//Множитель непрозрачности
		float delay;														//Задержка анимации
		
		//Методы
		
		public void Set( Constellation constellation )
		{
			// Every field that Update reads, including the three renderers, is set here. Calling
			// Set again rebuilds everything and clears the existing meshes in place.
			this.constellation = constellation;
			
			graph = ObjectsDB.GetStarsPairs( constellation );
			
			Vertices = transform.Find("Vertices");
			verticesRenderer = Vertices.GetComponent<Renderer>();
			
			Lines = transform.Find("Lines");
			linesRenderer = Lines.GetComponent<Renderer>();
			
			FakeStars = transform.Find("FakeStars");
			fakeStarsRenderer = FakeStars.GetComponent<Renderer>();
			
			int starsCount = graph.vertices.Count;
			int pairsCount = graph.arcs.Count;
			
			minParsecDistance = double.PositiveInfinity;
			maxParsecDistance = 0;
			minMagnitude = double.PositiveInfinity;
			maxMagnitude = double.NegativeInfinity;
			
			List<double> l = new List<double>();								//Вычисление минимальных значений, ограничение и вычисление медианной дистанции
			
			for (int i = 0; i != starsCount; i++)
			{
				Star s = graph.vertices[i];
			double d = s.distance;
				
				minParsecDistance = Math.Min(minParsecDistance, d);
				maxParsecDistance = Math.Max(maxParsecDistance, d);
				l.Add(d);
		double m = -s.magnitude;
				
				minMagnitude = Math.Min(minMagnitude, m);
				maxMagnitude = Math.Max(maxMagnitude, m);
			}
			
			l.Sort( (x, y) => Math.Sign(x - y) );
			
			// The graph needs at least one star, because with none this index throws.
			medianParsecDistance = l[starsCount / 2];
			
			double d1 = medianParsecDistance - minParsecDistance;
			double d2 = maxParsecDistance - medianParsecDistance;
			
			// Each half of the distance range, below and above the median, is stretched to twice
			// the scene radius. With radius 1, min 10, median 50 and max 250, coef1 = 2/40 = 0.05
			// and coef2 = 2/200 = 0.01. A zero-width half falls back to the raw radius and then
			// contributes nothing.
			double physicalRadius = 2 * constellation.RadiusInScene;		//Коэффициенты масштабирования дистанций
			distanceCoef1 = d1 > 0 ? physicalRadius / d1 : physicalRadius;
			distanceCoef2 = d2 > 0 ? physicalRadius / d2 : physicalRadius;
			
			starPos.Clear();
			
			Dictionary<Star, Vector3> starNormal = new Dictionary<Star, Vector3>();
			
			for (int i = 0; i != starsCount; i++)
			{
				Star s = graph.vertices[i];
				starNormal[s] = (Vector3)s.direction;
				// Each star keeps its true direction but gets the compressed distance.
				starPos[s] = starNormal[s] * (float)FakeDistance(s.distance);
			}
			
			double min = FakeDistance(minParsecDistance);					//Вычисляем описанную сферу для созвездия
			double max = FakeDistance(maxParsecDistance);						
			
			Vector3D normal = constellation.direction;
			// Center and radius come from the nearest and farthest compressed distances along the
			// constellation's direction, not from the stars' sideways spread.
			constellationCenter = normal * ((max + min) / 2);
			constellationRadius = (max - min) / 2;
			
			Vector3D foo = normal * Constellation.MagicDistance;
			// Halfway between that center and the point at MagicDistance in the same direction.
			rotationCenter = (foo + constellationCenter) / 2;
			
			// A box ten radii wide on each side is given to the star and line meshes as fixed
			// bounds instead of bounds computed from their vertices.
			Bounds initialBounds =   new Bounds( (Vector3)constellationCenter, (Vector3)(Vector3D.one * 10 * constellationRadius) );
			
			
			Star head = null;
			// The head is the star whose direction is closest to the constellation's direction;
			// with no stars it stays null.
			float bestSqrMag = float.PositiveInfinity;					//Ищем головную звезду
			
			Vector3 norm = (Vector3)normal;
			
			foreach( Star s in starPos.Keys )
			{
				
				float sqrMag = ( norm - starNormal[s] ).sqrMagnitude;
				
				if( bestSqrMag > sqrMag )
				{
					bestSqrMag = sqrMag;
					head = s;
				}
				
				
			}
			
			starOrder.Clear();
			Depth = 0;
			if (head != null) starOrder[ head ] = 0;						//Головная звезда всегда в моменте = 0
			
			if (head != null && starsCount > 1)								//Если звезда есть и она не одна - анимируем
			{
				
				starOrder[ head ] = 0;										//Головная звезда в моменте = 0 (начало анимации)
				
				int c = 1;
				
				// This is breadth-first layering. Each pass labels the unlabeled end of any arc
				// whose other end was labeled in an earlier pass, so a star's layer is its arc
				// count on the shortest path from the head. The strict < Depth test stops stars
				// labeled in the current pass from spreading further, whatever the arc order.
				while( c < starsCount )
				{
					Depth++;
					
					foreach( KeyValuePair<Star, Star> kvp in graph.arcs )
					{
						if( starOrder.ContainsKey( kvp.Key ) && starOrder[ kvp.Key ] < Depth && !starOrder.ContainsKey( kvp.Value ) )//Звезде, соединенной дугой со звездой предыдущих шагов, присваиваем текущий шаг
						{
							starOrder[ kvp.Value ] = Depth;
						}
						
						if( starOrder.ContainsKey( kvp.Value ) && starOrder[ kvp.Value ] < Depth && !starOrder.ContainsKey( kvp.Key ) )
						{
							starOrder[ kvp.Key ] = Depth;
						}
						
					}
					
					// When no star is added, the rest cannot be reached from the labeled ones. The
					// first unlabeled vertex in list order is then seeded at this depth and
					// spreads in the next pass.
					if( starOrder.Count == c )
					{
						
						foreach( Star s in graph.vertices )							//Если ни одна звезда не появилась в этом моменте, берем первую же оставшуюся и присваиваем ей текущий шаг
						{
							if( !starOrder.ContainsKey( s ) )
							{
								starOrder[ s ] = Depth;
								break;
							}
							
						}
						
					}
					
					c = starOrder.Count;
					
				}
				
				// Sorts the graph's own vertex list in place by layer, so GetStars returns the
				// stars in this order.
				graph.vertices.Sort( (Star x, Star y) => Math.Sign ( starOrder[x] - starOrder[y] ) );	
				
				// Walking the sorted stars, the step grows by one when the layer changes or when
				// the even spread i * stepCount / (n - 1), in integer math, gets ahead of it. For
				// layers 0, 1, 1, 2, stepCount is 3, the spread is 0, 1, 2, 3, and the stars get
				// steps 0, 1, 2, 3. The step grows by at most one per star.
				int stepCount = Math.Min( 8, starsCount - 1 );					//Перераспределяем звезды по шагам анимации
				
				Depth = 0;
				
				for ( int i = 0, l0 = 0; i != starsCount; i++ )
				{
					Star s = graph.vertices[i];
					int d = starOrder[s];
					float d0 = i * stepCount / (starsCount - 1);	
					if ( d > l0 || d0 > Depth )
					{
						Depth++;
					}
					
					starOrder[s] = Depth;
					l0 = d;
				}
			}
			
			// A step lasts 0.15 s unless the steps would overrun 1.5 s: Depth 3 gives min(0.15,
			// 0.375) = 0.15, and Depth 14 gives 0.1.
			stepTime = Mathf.Min( StepTime, AnimationTime / (Depth + 1) );
			visibilityAnimationTime = selectionAnimationTime = 0;
			soundTrack = 0;
			
			//Создание gpu-меша
			
			MeshFilter verticesMeshFilter = Vertices.GetComponent<MeshFilter>();			
			
			if (verticesMeshFilter.mesh == null)
			{
				verticesMeshFilter.mesh = new Mesh();
			}
			else
			{
				verticesMeshFilter.mesh.Clear();
			}

			Vector3[] verticesMeshVertices = new Vector3[4 * starsCount];
			Vector3[] verticesMeshNormals = new Vector3[4 * starsCount];
			Vector2[] verticesMeshUV = new Vector2[4 * starsCount];
			int[] verticesMeshIndices = new int[6 * starsCount];
			
			for (int i = 0; i != starsCount; i++)
			{
				Star star = graph.vertices[i];
				Vector3 pos = starPos[star];
				// All four corners share the star's position and differ only in the signs in their
				// normals and in their UVs.
				verticesMeshVertices[i * 4    ] = pos;
				verticesMeshVertices[i * 4 + 1] = pos;
				verticesMeshVertices[i * 4 + 2] = pos;
				verticesMeshVertices[i * 4 + 3] = pos;
				
				float magnitude = 1;
				if( maxMagnitude > minMagnitude )
				{
					// Maps brightness into the range 0.5 to 1.5, and the brightest star gets 1.5.
					// When all stars are equal the size stays 1.
					magnitude = (float)( .5 + (-star.magnitude - minMagnitude) / (maxMagnitude - minMagnitude) );
				}
				
				// Normal z carries the star's appearance time, so step 0 appears after one
				// stepTime.
				float animationTime = (starOrder[star] + 1) * stepTime;
				
				verticesMeshNormals[i * 4    ] = new Vector3(-magnitude, -magnitude, animationTime);
				verticesMeshNormals[i * 4 + 1] = new Vector3(-magnitude,  magnitude, animationTime);
				verticesMeshNormals[i * 4 + 2] = new Vector3( magnitude, -magnitude, animationTime);
				verticesMeshNormals[i * 4 + 3] = new Vector3( magnitude,  magnitude, animationTime);
				
				// The color index picks a cell in a texture atlas of 2 columns and 4 rows: column
				// index / 4, and row 3 - index % 4 counted from the bottom, both in integer math.
				// Index 5 gives u from 0.5 to 1 and v from 0.5 to 0.75.
				int index = ( SkyUtils.ColorIndexFromBV( star.bv) / 16 );
				
				for (int j = 0; j != 4; j++)
				{
					verticesMeshUV[i * 4 + j] = new Vector2( 0.5f * ( uvTemplate[j].x + index / 4 ), 0.25f * ( uvTemplate[j].y + 3 - index % 4 ) );
				}
			}
			
			for (int i = 0; i != starsCount; i++)
			{
				// Two triangles per quad, using corners (0,1,2) and (2,1,3).
				verticesMeshIndices[i * 6    ] = i * 4;
				verticesMeshIndices[i * 6 + 1] = i * 4 + 1;
				verticesMeshIndices[i * 6 + 2] = i * 4 + 2;
				verticesMeshIndices[i * 6 + 3] = i * 4 + 2;
				verticesMeshIndices[i * 6 + 4] = i * 4 + 1;
				verticesMeshIndices[i * 6 + 5] = i * 4 + 3;
			}
			
			verticesMeshFilter.mesh.vertices = verticesMeshVertices;
			verticesMeshFilter.mesh.normals = verticesMeshNormals;
			verticesMeshFilter.mesh.uv = verticesMeshUV;
			verticesMeshFilter.mesh.triangles = verticesMeshIndices;
			
			verticesMeshFilter.mesh.bounds = initialBounds;
			
			
			MeshFilter linesMeshFilter = Lines.GetComponent<MeshFilter>();
			
			if (linesMeshFilter.mesh == null)
			{
				linesMeshFilter.mesh = new Mesh();
			}
			else
			{
				linesMeshFilter.mesh.Clear();
			}

			Vector3[] linesMeshVertices = new Vector3[4 * pairsCount];
			Vector3[] linesMeshNormals = new Vector3[4 * pairsCount];
			Vector2[] linesMeshUV = new Vector2[4 * pairsCount];
			Vector2[] linesMeshUV2 = new Vector2[4 * pairsCount];
			int[] linesMeshIndices = new int[6 * pairsCount];
			
			for (int i = 0; i != pairsCount; i++)
			{
				Star s1 = graph.arcs[i].Key;
				Star s2 = graph.arcs[i].Value;
				
				// Orients each arc so it starts at the star that appears first; the start position
				// goes in the vertices and the end position in the normals.
				if (starOrder[s1] > starOrder[s2])
				{
					s1 = graph.arcs[i].Value;
					s2 = graph.arcs[i].Key;
				}
				
				Vector3 p1 = starPos[s1];
				linesMeshVertices[i * 4    ] = p1;
				linesMeshVertices[i * 4 + 1] = p1;
				linesMeshVertices[i * 4 + 2] = p1;
				linesMeshVertices[i * 4 + 3] = p1;
				
				Vector3 p2 = starPos[s2];
				linesMeshNormals[i * 4    ] = p2;
				linesMeshNormals[i * 4 + 1] = p2;
				linesMeshNormals[i * 4 + 2] = p2;
				linesMeshNormals[i * 4 + 3] = p2;
				
				// UV carries only the corner signs, because both ends of the line already sit in
				// the position and normal fields.
				linesMeshUV[i * 4    ] = new Vector2( -1, -1 );
				linesMeshUV[i * 4 + 1] = new Vector2( -1,  1 );
				linesMeshUV[i * 4 + 2] = new Vector2(  1, -1 );
				linesMeshUV[i * 4 + 3] = new Vector2(  1,  1 );
				
				// UV2 holds the appearance times of the start star and the end star.
				Vector2 startFinishTime = new Vector2(starOrder[s1] + 1, starOrder[s2] + 1) * stepTime;
				linesMeshUV2[i * 4    ] = startFinishTime;
				linesMeshUV2[i * 4 + 1] = startFinishTime;
				linesMeshUV2[i * 4 + 2] = startFinishTime;
				linesMeshUV2[i * 4 + 3] = startFinishTime;
			}
			
			for (int i = 0; i != pairsCount; i++)
			{
				linesMeshIndices[i * 6    ] = i * 4;
				linesMeshIndices[i * 6 + 1] = i * 4 + 1;
				linesMeshIndices[i * 6 + 2] = i * 4 + 2;
				linesMeshIndices[i * 6 + 3] = i * 4 + 2;
				linesMeshIndices[i * 6 + 4] = i * 4 + 1;
				linesMeshIndices[i * 6 + 5] = i * 4 + 3;
			}
			
			linesMeshFilter.mesh.vertices = linesMeshVertices;
			linesMeshFilter.mesh. normals = linesMeshNormals;
			linesMeshFilter.mesh.uv = linesMeshUV;
			linesMeshFilter.mesh. uv2  = linesMeshUV2;
			linesMeshFilter.mesh.triangles = linesMeshIndices;
			
			linesMeshFilter.mesh.bounds = initialBounds;

			
			//Создание меша пыли вокруг созвездия
			
			MeshFilter fakeStarsMeshFilter = FakeStars.GetComponent<MeshFilter>();
			if (fakeStarsMeshFilter.mesh == null)
			{
				fakeStarsMeshFilter.mesh = new Mesh();
			}
			else
			{
				fakeStarsMeshFilter.mesh.Clear();
			}
			
			// Dust lies at random in a cube whose half-size is three quarters of the center's
			// distance, centered on the rotation center, and is regenerated on every Set.
			float fakeStarsRadius = (float)constellationCenter.magnitude * 3 / 4;
			
			Vector3 fakeStarsAxis = (Vector3)rotationCenter;
			
			Vector3[] fakeStarsMeshVertices = new Vector3[4 * 100];
			Vector2[] fakeStarsMeshUV = new Vector2[4 * 100];
			int[] fakeStarsMeshIndices = new int[6 * 100];
			
			for (int i = 0; i != 100; i++)
			{
				Vector3 pos = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * fakeStarsRadius + fakeStarsAxis;
				fakeStarsMeshVertices[i * 4    ] = pos;
				fakeStarsMeshVertices[i * 4 + 1] = pos;
				fakeStarsMeshVertices[i * 4 + 2] = pos;
				fakeStarsMeshVertices[i * 4 + 3] = pos;
				
				// Sizes are skewed small: u^4 falls below 0.2 for u under about 0.67, so about two
				// thirds of the quads take the minimum of 0.2 * starInfoScale, which is 4.8 at the
				// default.
				float size = starInfoScale * Mathf.Clamp( Mathf.Pow( UnityEngine.Random.Range(0f, 1f), 4 ), .2f, 1f );
				fakeStarsMeshUV[i * 4    ] = new Vector2( -size, -size );
				fakeStarsMeshUV[i * 4 + 1] = new Vector2( -size,  size );
				fakeStarsMeshUV[i * 4 + 2] = new Vector2(  size, -size );
				fakeStarsMeshUV[i * 4 + 3] = new Vector2(  size,  size );
			}
			for (int i = 0; i != 100; i++)
			{
				fakeStarsMeshIndices[i * 6    ] = i * 4;
				fakeStarsMeshIndices[i * 6 + 1] = i * 4 + 1;
				fakeStarsMeshIndices[i * 6 + 2] = i * 4 + 2;
				fakeStarsMeshIndices[i * 6 + 3] = i * 4 + 2;
				fakeStarsMeshIndices[i * 6 + 4] = i * 4 + 1;
				fakeStarsMeshIndices[i * 6 + 5] = i * 4 + 3;
			}
			
			fakeStarsMeshFilter.mesh.vertices = fakeStarsMeshVertices;
			fakeStarsMeshFilter.mesh.uv = fakeStarsMeshUV;
			fakeStarsMeshFilter.mesh.triangles = fakeStarsMeshIndices;
			// Unlike the other two meshes, this one gets bounds computed from its positions.
			fakeStarsMeshFilter.mesh.RecalculateBounds();
			
		}
		
		double FakeDistance(double distance)
		{
			// A piecewise linear squeeze: the part up to the median scales by distanceCoef1 and
			// the part beyond it by distanceCoef2, then MagicDistance * (1 + 0.25 *
			// constellation.scale) is added. With the Set example, 100 pc gives (50 - 10) * 0.05 +
			// 50 * 0.01 = 2.5 plus that offset.
			double m = Math.Min( distance, medianParsecDistance );
			double x = distance - m;
			
			m -= minParsecDistance;
			m *= distanceCoef1;
			x *= distanceCoef2;
			double scale = 1 + constellation.scale * 0.25f;
			return m + x + Constellation.MagicDistance * scale;
		}
		
		
		public float alpha { get{ return _alpha; } }
		
		public void UpdateParameters( bool targetVisible, bool imageVisible, float magnitude )
		{
			// Moves alpha toward 1 or 0 through MathEx.go_to with a rate of at least 0.05; when
			// imageVisible is true, delay postpones the animations by 0.25 s.
			MathEx.go_to( ref _alpha, targetVisible ? 1 : 0, Mathf.Max( .05f, Time.deltaTime ) );
			
			delay = imageVisible ? 0.25f : 0f;
			
			magCoef = 1 + 0.25f * magnitude;
		}
		
		
		void Update()
		{
			transform.position = (Vector3)SkyCoreBase.NavigatorPosition;	//Позиция графа - всегда позиция наблюдателя
			
			Color color = VisualState.GetColorByKey("FilterColor", null);					//Перенос цвета в переменную
			
			float infoFade = InfoState.infoFade;									//НепрозрачностьInfoState
			
			// Vertex opacity ramps up as the field of view goes from 0.01 to 1, so 0.505 gives 0.5
			// before multiplying by alpha.
			float vertexAlpha = Mathf.Clamp01((float)(( SkyCoreBase.Viewer.UniversalFieldOfView - 0.01 ) / 0.99)) * alpha;	//Непрозрачность вершин
			float lineAlpha = constellation.ScaleBrightness(SkyCoreBase.Viewer.UniversalFieldOfView) * alpha;				//Непрозрачность линий
			float fakeStarsAlpha = 0;																			//Непрозрачность пыли
			
			// While infoFade is below 1 and InfoState shows this constellation, the opacities
			// blend toward 1 and the dust appears. In any other case they drop with infoFade to
			// the fourth power, so 0.5 gives 0.0625.
			if( infoFade < 1 && InfoState.skyObject == constellation)			//Выисление прозрачностей объектов
			{
				vertexAlpha = vertexAlpha * InfoState.infoFade + 1 - InfoState.infoFade;
				lineAlpha = lineAlpha * infoFade + 1 - InfoState.infoFade;
				fakeStarsAlpha = 0.8f * (1 - infoFade);
			}
			
			else
			{
				float k = Mathf.Pow( infoFade, 4 );
				vertexAlpha *= k;
				lineAlpha *= k;
			}
			
			bool isSelected = constellation == SkyCoreBase.SelectedObject;
			// The timestamp is set only at full alpha while selected, and it resets when hidden or
			// deselected, so the next selection replays the animation from the start.
			if (alpha == 1 && isSelected && selectionAnimationTime == 0)						//Запуск анимации выбора
			{
				selectionAnimationTime = Time.realtimeSinceStartup;
			}
			else if (alpha == 0 || !isSelected)
			{
				if (selectionAnimationTime > 0)													//Прерывание анимации выбора
				{
					selectionAnimationTime = 0;
				}
			}
			
			if (alpha == 1 && visibilityAnimationTime == 0)										//Запуск анимации видимости
			{
				visibilityAnimationTime = Time.realtimeSinceStartup;
			}
			else if (alpha == 0 && visibilityAnimationTime > 0)
			{
				visibilityAnimationTime = 0;
			}
			
			// Both elapsed times subtract delay, so they are negative during the delay and 0 when
			// no animation runs.
			float vt = visibilityAnimationTime > 0 ? Time.realtimeSinceStartup - visibilityAnimationTime - delay : 0;			//Время последней анимации
			float st = selectionAnimationTime > 0 ? Time.realtimeSinceStartup - selectionAnimationTime - delay : 0;
			
			// The clamped brightest negated magnitude gives a scale from 1 at -1 to 1.25 at 1, so
			// 0 gives 1.125.
			double mag = MathEx.clamp( maxMagnitude, -1, 1 );					//Звездная величина самой яркой звезды, ограниченная
			double scale = ( 1.25 * ( mag + 1) + 1 * (1 - mag) ) / 2;
			double viewerScale = (1 + 2.5 * SkyCoreBase.Viewer.Scale) * Utils.PixelScale(1);
			
			scale *= viewerScale * magCoef;										
			
			double baseScale = starBaseScale * scale;							//Финальное вычисление размера звезды для 2d
			double selectedScale = starSelectedScale * scale;
			double infoScale = starInfoScale * viewerScale;					
			// The selected size blends toward the info size as infoFade drops.
			double scaleSomehow = selectedScale * infoFade + infoScale * (1 - infoFade);
			
			Vector3 cameraDirection = (Vector3)SkyCoreBase.Viewer.Forward;
			
			
			verticesRenderer.material.SetFloat( "_BaseScale", (float)baseScale );	//Отправка параметров в шейдеры
			verticesRenderer.material.SetFloat( "_SelectedScale", (float)scaleSomehow );	
			verticesRenderer.material.SetFloat( "_MinStar", infoFade );
			verticesRenderer.material.SetFloat( "_AnimationTime", st );			//Время анимации как есть
			verticesRenderer.material.SetColor( "_Color", color * vertexAlpha );
			
			// Line widths start near 1.75 and 2.25 times their base and ease back toward 1, giving
			// 1.375 and 1.625 one second in; times that are not positive keep a factor of 1.
			float lb = lineBaseWidth * (vt > 0 ? (1.75f + vt) / (1 + vt) : 1);		//Ширина линий
			float ls = lineSelectedWidth * (st > 0 ? (2.25f + st) / (1 + st) : 1);
			
			linesRenderer.material.SetFloat( "_BaseWidth", lb * Utils.PixelScale(1) );
			linesRenderer.material.SetFloat( "_SelectedWidth", ls * Utils.PixelScale(1) );
			linesRenderer.material.SetFloat( "_StarOffset", lineOffset * Utils.PixelScale(1) );
			linesRenderer.material.SetFloat( "_StarFade", lineFade * Utils.PixelScale(1) );
			linesRenderer.material.SetVector( "_CameraDir", cameraDirection );
			linesRenderer.material.SetVector( "_Center", (Vector3)constellationCenter );
			linesRenderer.material.SetFloat( "_Radius", (float)constellationRadius );
			linesRenderer.material.SetFloat( "_InfoFade", infoFade );
			linesRenderer.material.SetFloat( "_Alpha", lineBaseAlpha * infoFade + lineInfoAlpha * (1 - infoFade) );
			linesRenderer.material.SetFloat( "_VisibilityTime", vt );
			linesRenderer.material.SetFloat( "_SelectionTime", st );
			linesRenderer.material.SetColor( "_Color", color * lineAlpha );
			
			fakeStarsRenderer.material.SetFloat( "_Scale", (float)viewerScale );	//Пыль
			fakeStarsRenderer.material.SetColor( "_Color", color * fakeStarsAlpha );
			
			if (st > 0 && stepTime > 0)						//Проверка достижения следующего слоя и воспроизведения звука
			{
				// Counts whole steps elapsed, capped at Depth + 1. One sound plays in a frame when
				// the count rises, even if several steps passed.
				int t = Math.Min( (int)(st / stepTime), Depth + 1 );

				if (soundTrack < t)
				{
					Audio.PlayOneOfCategory( "Stars" );
				}
				
				soundTrack = t;
			}
			
		}
		
		public double FunCameraDistance( Vector3D ray )
		{
			
			// For a unit ray, this projects the center's offset onto the ray from the rotation
			// center. It then adds half the chord that a sphere of radius |constellationCenter|
			// around constellationCenter cuts on that line, capped at 1.25 times the rotation
			// center's distance. If the line misses that sphere, the square root gives NaN and
			// Math.Min returns it.
			double d = constellationCenter.magnitude;
			double scale = Vector3D.Dot( constellationCenter - rotationCenter, ray );
			Vector3D c = rotationCenter + scale * ray;
			double dist = ( constellationCenter - c ).sqrMagnitude;
			
			return Math.Min( rotationCenter.magnitude * 1.25, scale + Math.Sqrt( d * d - dist ) );
		}
		
		public List<Star> GetStars()			//Возвращает набор звезд графа
		{
			// Returns the graph's own list; after Set it is ordered by animation step when there
			// is more than one star.
			return graph.vertices;
		}
		
		public Vector3D GetStarPos( Star s )	//Возвращает позицию в системе обобщенных координат
		{
			// Throws KeyNotFoundException for a star that the last Set did not place.
			return (Vector3D)starPos[s];
		}

	}
	
}
