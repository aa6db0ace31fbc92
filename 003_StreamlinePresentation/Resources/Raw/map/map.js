// The map screen's page script. The app calls the functions of window.streamlineMap (see
// MapWebViewBridge); the page posts the user's taps, long presses and drags back as navigations to
// streamline-map://<URL-encoded JSON>. Coordinates come in GeoJSON order (longitude first) inside
// GeoJSON and as lat/lng in the posted events, each of which also tells the map's zoom.
(function () {
    'use strict';

    var SNAP_PIXELS = 15;

    var map = L.map('map', { zoomControl: false }).setView([0, 0], 2);
    L.tileLayer('https://tile.openstreetmap.org/{z}/{x}/{y}.png', {
        maxZoom: 19,
        attribution: '&copy; OpenStreetMap contributors'
    }).addTo(map);

    var dataLayer = L.featureGroup().addTo(map);
    var handleLayer = L.layerGroup().addTo(map);
    var features = {};   // feature id -> { feature, layer }
    var hidden = {};     // feature or group id -> true while the legend hides it
    var lastGeoJson = null;
    var options = { draw: false, snapping: true };
    var selectedId = null;
    var cursor = null;

    // ---- messages to the app: one navigation at a time, so none is lost

    var queue = [];
    var sending = false;

    function post(message) {
        message.zoom = map.getZoom();
        queue.push(message);
        if (!sending) {
            flush();
        }
    }

    function flush() {
        var next = queue.shift();
        if (!next) {
            sending = false;
            return;
        }
        sending = true;
        window.location.href = 'streamline-map://' + encodeURIComponent(JSON.stringify(next));
        setTimeout(flush, 30);
    }

    window.onerror = function (message) {
        post({ type: 'error', message: String(message) });
    };

    // ---- drawing

    function idOf(feature) {
        if (feature.id !== undefined && feature.id !== null) {
            return String(feature.id);
        }
        var p = feature.properties || {};
        return p.id !== undefined && p.id !== null ? String(p.id) : '';
    }

    function kindOf(feature) {
        var type = feature.geometry ? feature.geometry.type : '';
        if (type === 'Point' || type === 'MultiPoint') {
            return 'marker';
        }
        return type === 'LineString' || type === 'MultiLineString' ? 'polyline' : 'polygon';
    }

    function colorOf(feature) {
        var p = feature.properties || {};
        return p.stroke || p['marker-color'] || p.color || '#3388ff';
    }

    function pathStyle(feature, selected) {
        var p = feature.properties || {};
        var color = colorOf(feature);
        return {
            color: selected ? '#ff5722' : color,
            weight: (Number(p['stroke-width']) || 3) + (selected ? 2 : 0),
            opacity: p['stroke-opacity'] !== undefined ? Number(p['stroke-opacity']) : 1,
            fillColor: p.fill || color,
            fillOpacity: p['fill-opacity'] !== undefined ? Number(p['fill-opacity']) : 0.3,
            bubblingMouseEvents: false
        };
    }

    function pointIcon(feature, selected) {
        var color = colorOf(feature);
        return L.divIcon({
            className: '',
            html: '<div class="point' + (selected ? ' selected' : '') + '" style="width:18px;height:18px;background:' + color + '"></div>',
            iconSize: [18, 18],
            iconAnchor: [9, 9]
        });
    }

    function isHidden(feature) {
        var group = (feature.properties || {}).group;
        return !!hidden[idOf(feature)] || (group !== undefined && !!hidden[String(group)]);
    }

    function listen(layer, feature) {
        var id = idOf(feature);
        var kind = kindOf(feature);
        layer.on('click', function (e) {
            post({ type: kind + 'Clicked', id: id, lat: e.latlng.lat, lng: e.latlng.lng });
        });
        layer.on('contextmenu', function (e) {
            post({ type: kind + 'LongPressed', id: id, lat: e.latlng.lat, lng: e.latlng.lng });
        });
        if (kind === 'marker') {
            layer.on('dragend', function () {
                var at = snap(layer.getLatLng(), id);
                layer.setLatLng(at);
                post({ type: 'featureDragEnded', id: id, lat: at.lat, lng: at.lng });
            });
        }
    }

    function draw(geoJson, fitBounds) {
        lastGeoJson = geoJson;
        dataLayer.clearLayers();
        features = {};
        L.geoJSON(geoJson, {
            pointToLayer: function (feature, latlng) {
                return L.marker(latlng, {
                    icon: pointIcon(feature, idOf(feature) === selectedId),
                    draggable: options.draw
                });
            },
            style: function (feature) {
                return pathStyle(feature, idOf(feature) === selectedId);
            },
            onEachFeature: function (feature, layer) {
                features[idOf(feature)] = { feature: feature, layer: layer };
                listen(layer, feature);
                var name = (feature.properties || {})['p-name'];
                if (name) {
                    layer.bindTooltip(String(name));
                }
            }
        });
        showVisible();
        if (selectedId && !features[selectedId]) {
            selectedId = null;
        }
        showHandles();
        if (fitBounds && dataLayer.getLayers().length > 0) {
            map.fitBounds(dataLayer.getBounds(), { padding: [32, 32], maxZoom: 17 });
        }
    }

    function showVisible() {
        Object.keys(features).forEach(function (id) {
            var entry = features[id];
            if (isHidden(entry.feature)) {
                dataLayer.removeLayer(entry.layer);
            } else if (!dataLayer.hasLayer(entry.layer)) {
                dataLayer.addLayer(entry.layer);
            }
        });
    }

    function restyle(id) {
        var entry = features[id];
        if (!entry) {
            return;
        }
        var selected = id === selectedId;
        if (entry.layer.setIcon) {
            entry.layer.setIcon(pointIcon(entry.feature, selected));
        } else {
            entry.layer.setStyle(pathStyle(entry.feature, selected));
        }
    }

    // ---- editing a selected line or polygon in draw mode

    function vertices(feature) {
        var g = feature.geometry;
        if (g.type === 'LineString') {
            return g.coordinates.slice();
        }
        if (g.type === 'Polygon') {
            return g.coordinates[0].slice(0, g.coordinates[0].length - 1);
        }
        return null;
    }

    function handle(latlng, midpoint) {
        return L.marker(latlng, {
            draggable: true,
            icon: L.divIcon({
                className: '',
                html: '<div class="handle' + (midpoint ? ' midpoint' : '') + '" style="width:14px;height:14px"></div>',
                iconSize: [14, 14],
                iconAnchor: [7, 7]
            })
        });
    }

    function showHandles() {
        handleLayer.clearLayers();
        var entry = selectedId ? features[selectedId] : null;
        var points = entry && options.draw ? vertices(entry.feature) : null;
        if (!points) {
            return;
        }
        var id = selectedId;
        var closed = entry.feature.geometry.type === 'Polygon';
        points.forEach(function (p, index) {
            var vertex = handle([p[1], p[0]], false).addTo(handleLayer);
            vertex.on('click', function (e) {
                post({ type: 'lineVertexTapped', id: id, index: index, lat: e.latlng.lat, lng: e.latlng.lng });
            });
            vertex.on('dragend', function () {
                var at = snap(vertex.getLatLng(), id);
                post({ type: 'lineVertexDragEnded', id: id, index: index, lat: at.lat, lng: at.lng });
            });
        });
        var segments = closed ? points.length : points.length - 1;
        for (var i = 0; i < segments; i++) {
            (function (index) {
                var a = points[index];
                var b = points[(index + 1) % points.length];
                var midpoint = handle([(a[1] + b[1]) / 2, (a[0] + b[0]) / 2], true).addTo(handleLayer);
                midpoint.on('click', function (e) {
                    post({ type: 'lineMidpointTapped', id: id, index: index, lat: e.latlng.lat, lng: e.latlng.lng });
                });
                midpoint.on('dragend', function () {
                    var at = snap(midpoint.getLatLng(), id);
                    var coordinates = points.slice();
                    coordinates.splice(index + 1, 0, [at.lng, at.lat]);
                    if (closed) {
                        coordinates.push(coordinates[0]);
                    }
                    post({ type: 'lineMidpointDragEnded', id: id, coordinates: coordinates });
                });
            })(i);
        }
    }

    // A dropped point close to a vertex of another shown feature takes that vertex's place.
    function snap(latlng, ownId) {
        if (!options.snapping) {
            return latlng;
        }
        var at = map.latLngToContainerPoint(latlng);
        var best = null;
        var bestDistance = SNAP_PIXELS;
        Object.keys(features).forEach(function (id) {
            var entry = features[id];
            if (id === ownId || isHidden(entry.feature)) {
                return;
            }
            var g = entry.feature.geometry;
            var positions = g.type === 'Point' ? [g.coordinates] : (vertices(entry.feature) || []);
            positions.forEach(function (p) {
                var candidate = L.latLng(p[1], p[0]);
                var distance = map.latLngToContainerPoint(candidate).distanceTo(at);
                if (distance < bestDistance) {
                    best = candidate;
                    bestDistance = distance;
                }
            });
        });
        if (!best) {
            return latlng;
        }
        post({ type: 'snapEngaged' });
        return best;
    }

    map.on('click', function (e) {
        post({ type: 'emptyTapped', lat: e.latlng.lat, lng: e.latlng.lng });
    });

    // ---- what the app calls

    window.streamlineMap = {
        drawGeoJsonRaw: function (geoJson, fitBounds) {
            draw(geoJson, fitBounds);
        },
        showInitialPosition: function (minLat, minLng, maxLat, maxLng) {
            if (minLat <= maxLat && minLng <= maxLng) {
                map.fitBounds([[minLat, minLng], [maxLat, maxLng]], { padding: [32, 32], maxZoom: 17 });
            }
        },
        applyAppearanceOptions: function (appearance) {
            var drawChanged = !!appearance.draw !== options.draw;
            options.draw = !!appearance.draw;
            options.snapping = appearance.snapping !== false;
            map.setMinZoom(appearance.minZoom || 0);
            map.setMaxZoom(appearance.maxZoom || 19);
            if (appearance.zoom >= 0) {
                map.setZoom(appearance.zoom);
            }
            if (drawChanged && lastGeoJson) {
                draw(lastGeoJson, false);
            }
        },
        updateFeatureVisibility: function (visibleIds, hiddenIds) {
            visibleIds.forEach(function (id) { delete hidden[id]; });
            hiddenIds.forEach(function (id) { hidden[id] = true; });
            showVisible();
        },
        showLineDrawingCursor: function (lng, lat) {
            if (!cursor) {
                cursor = L.circleMarker([lat, lng], { radius: 10, color: '#ff5722', dashArray: '4', fill: false, interactive: false });
            }
            cursor.setLatLng([lat, lng]).addTo(map);
        },
        hideLineDrawingCursor: function () {
            if (cursor) {
                map.removeLayer(cursor);
            }
        },
        setSnappingEnabled: function (enabled) {
            options.snapping = !!enabled;
        },
        selectMapFeature: function (id) {
            var previous = selectedId;
            selectedId = String(id);
            restyle(previous);
            restyle(selectedId);
            showHandles();
        },
        deselectMapFeature: function () {
            var previous = selectedId;
            selectedId = null;
            restyle(previous);
            showHandles();
        }
    };

    post({ type: 'mapReady' });
})();
