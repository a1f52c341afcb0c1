/*
 * Builds a fixed list of four banners, each with an id and Spanish and English rich-text titles,
 * with a link on the first three only. It then serializes the list with JsonUtility and writes it
 * to banners.json in the persistent data folder.
 */
using com.pelvania.common.banners;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BannersTest : MonoBehaviour
{
	void Start()
	{
		Banners banners = new Banners()
		{
			version = 0,
		};

		Banner banner = new Banner()
		{
			id = 1,
			title_es = "<b>Comunidad AClass:</b> <i>Forma parte de nuestra red</i>",
			title_en = "<b>AClass Community:</b> <i>Be part of our network</i>",
			url = "http://www.vendor-site.example/pelvania/tutorials.html"

		};
		List<Banner> list = new List<Banner>();
		list.Add(banner);

		banner = new Banner()
		{
			id = 2,
			title_es = "<b>Cursos y Tutoriales:</b> <i>Aprende con nosotros</i>",
			title_en = "<b>Courses and Tutorials:</b> <i>Learn with us</i>",
			url = "http://www.vendor-site.example/pelvania/beta/"
		};
		list.Add(banner);

		banner = new Banner()
		{
			id = 3,
			title_es = "<b>Noticias Destacadas:</b> <i>Descubre nuevos contenidos</i>",
			title_en = "<b>Featured News:</b> <i>Disover our contents</i>",
			url = "http://www.vendor-site.example/pelvania/featured.html"
		};
		list.Add(banner);

		// This entry leaves url unset, unlike the three before it.
		banner = new Banner()
		{
			id = 4,
			title_es = "Desbloquea las funcionalidades PRO",
			title_en = "Unlock PRO functionalities",
		};
		list.Add(banner);

		banners.items = list.ToArray();

		// The file is replaced on each run, and the b and i tags stay as plain text inside the
		// JSON strings.
		File.WriteAllText(Application.persistentDataPath + "/banners.json", JsonUtility.ToJson(banners));
	}

	void Update()
	{

	}
}
